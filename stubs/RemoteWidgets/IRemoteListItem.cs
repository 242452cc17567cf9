// Replacement for the maker's remote-control widget library (RemoteWidgets): what a list item
// and its list give each other.
using System.Drawing;
using System.Windows.Forms;

namespace RemoteWidgets
{
    public interface IRemoteListItem
    {
        int RequiredLines(RemoteState state);
        void Paint(Graphics g, Rectangle bounds, RemoteState state, bool backgroundAlreadyFilled);
        void HandleKey(RemoteKeyArgs keyArgs);
    }

    public interface IRemoteListItemClickHandler
    {
        bool HandleMouseClick(MouseButtons buttons, Point location);
        bool HandleMouseDoubleClick(MouseButtons buttons, Point location);
    }

    public interface IRemoteListSupport
    {
        Font Font { get; }
        RemoteColors RemoteColors { get; }
    }
}
