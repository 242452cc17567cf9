namespace CmPlayerTenFoot
{
	/// <summary>
	/// The panel the window shows. Options is pinned to 4, so GlobalConfig is 5.
	/// </summary>
	enum WindowPanel { None, FileList, Player, Options = 4, GlobalConfig };
}
