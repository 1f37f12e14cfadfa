/*
 * 替身：代替录像机的原生日志库 Log.dll（VideoShow2 的 Luping 通过 P/Invoke 调用）。
 * SetCallBack 保存 Luping 交来的调试回调；LogOut 供 AudioVideoProc.dll 替身把消息交给这个回调。
 * 由 VideoShow2.csproj 在有 x86_64-w64-mingw32-gcc 时编译为 64 位 Windows DLL。
 */
#include <stddef.h>

typedef void (*CallbackDebug)(const char *message);

static CallbackDebug debugCallback = NULL;

__declspec(dllexport) void SetCallBack(CallbackDebug fun)
{
    debugCallback = fun;
}

__declspec(dllexport) void LogOut(const char *message)
{
    if (debugCallback != NULL)
    {
        debugCallback(message);
    }
}
