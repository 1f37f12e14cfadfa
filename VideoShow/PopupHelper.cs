using System.Windows.Controls.Primitives;

namespace VideoShow
{
    /// <summary>
    /// 底部菜单弹出框：同一时间只打开一个
    /// </summary>
    public static class PopupHelper
    {
        /// <summary>
        /// The one popup that is open, or null when none is open. Opening through
        /// ShowOrHideContentPopup always closes the previous popup first.
        /// </summary>
        private static Popup currentPopup;

        /// <summary>
        /// 关闭当前弹出框（点在弹出框自身上时不关闭）
        /// </summary>
        public static void CloseCurrentPopup()
        {
            // Touch is checked as well as the mouse, so a tap inside the menu does not close it.
            if (currentPopup == null || currentPopup.IsMouseOver || currentPopup.AreAnyTouchesOver)
            {
                return;
            }
            currentPopup.IsOpen = false;
            currentPopup = null;
        }

        /// <summary>
        /// 在按钮上方打开弹出框，再点一次关闭
        /// </summary>
        /// <param name="popup">弹出框，PlacementTarget 为它的按钮</param>
        /// <param name="horizontalOffset">弹出框比按钮宽出的一半，用于居中</param>
        public static void ShowOrHideContentPopup(Popup popup, double horizontalOffset)
        {
            // A second press on the same button closes its popup instead of reopening it.
            if (currentPopup == popup && popup.IsOpen)
            {
                popup.IsOpen = false;
                currentPopup = null;
                return;
            }
            if (currentPopup != null)
            {
                currentPopup.IsOpen = false;
            }
            popup.Placement = PlacementMode.Top;
            // A negative offset moves the popup left. A popup 100 wider than its button is given
            // 50 and sits centred above it.
            popup.HorizontalOffset = -horizontalOffset;
            popup.IsOpen = true;
            currentPopup = popup;
        }
    }
}
