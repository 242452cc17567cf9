using System.Windows.Forms;
using PreferencesCrm;
using RemoteWidgets;
using RendererCrm;
using DiagnosticsCrm;

using CmPlayerTenFoot.Properties;

namespace CmPlayerTenFoot
{
	/// <summary>
	/// Options is pinned to 4, so GlobalConfig is 5.
	/// </summary>
	enum VLanPanel { None, FileList, Player, Options = 4, GlobalConfig };
}
