using System.Windows.Forms;

namespace VideoShow
{
    /// <summary>
    /// 快捷键修饰符。可以进行按位或操作
    /// </summary>
    internal enum HotkeyModifiers
    {
        MOD_ALT = 0x0001,       //ALT   
        MOD_CONTROL = 0x0002,       //CTRL   
        MOD_SHIFT = 0x0004,       //SHIFT   
        MOD_WIN = 0x0008,       //WINDOWS   
    }
}
