using System.Windows.Controls.Primitives;

namespace VideoShow.menu
{
    /// <summary>
    /// 底部菜单弹出框的基类
    /// </summary>
    public class PopupEx : Popup
    {
    }
}
