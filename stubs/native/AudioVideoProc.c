/*
 * 替身：代替录像机的原生录屏库 AudioVideoProc.dll（VideoShow2 的 Luping 通过 P/Invoke 调用）。
 * 只导出 Luping 的 Inits、SetRecord、Dowork、Close 实际调用的入口；按模块号保存传入的参数与录制状态，
 * 开始/暂停/继续累计录制时长，FinishRecord 按 SetRecordFileName 给出的文件名创建文件，
 * 写入录制参数与时长（不采集屏幕与声音）。消息经 Log.dll 替身的回调交给 Luping。
 * 由 VideoShow2.csproj 在有 x86_64-w64-mingw32-gcc 时编译为 64 位 Windows DLL。
 */
#include <stdio.h>
#include <string.h>
#include <time.h>

#define EXPORT __declspec(dllexport)
#define MODULE_MAX 8

__declspec(dllimport) void LogOut(const char *message);

typedef struct
{
    int created;
    int inited;
    int bitRate;
    int camera;
    char fileName[1024];
    char mixFilter[512];
    int micPattern, micNum;
    int x, y, w, h;
    int fixW, fixH;
    int isRtmp, frameRate, isVideo, isSound, isMicro, secondaryScreen;
    int state;          /* 0 空闲 1 录制中 2 暂停 */
    time_t started;     /* 本段录制开始时间 */
    double seconds;     /* 已录制秒数（不含暂停） */
} Module;

static Module modules[MODULE_MAX];
static int mindCapAttrWarn = 1;
static char splitStr[] = "|#|";

static void Log2(const char *what, int num)
{
    char buf[1200];
    snprintf(buf, sizeof(buf), "AudioVideoProc: %s %d", what, num);
    LogOut(buf);
}

static Module *Get(int num)
{
    if (num < 0 || num >= MODULE_MAX || !modules[num].created)
    {
        Log2("no module", num);
        return NULL;
    }
    return &modules[num];
}

EXPORT int Module_New(int num)
{
    if (num < 0 || num >= MODULE_MAX)
    {
        return 0;
    }
    memset(&modules[num], 0, sizeof(Module));
    modules[num].created = 1;
    Log2("Module_New", num);
    return 1;
}

EXPORT int Module_Delete(int num)
{
    if (Get(num) == NULL)
    {
        return 0;
    }
    memset(&modules[num], 0, sizeof(Module));
    Log2("Module_Delete", num);
    return 1;
}

EXPORT void SetMindCapAttrWarn(int isMind)
{
    mindCapAttrWarn = isMind;
}

EXPORT char *GetSplitStr(void)
{
    return splitStr;
}

EXPORT int Init(int num)
{
    Module *m = Get(num);
    if (m == NULL)
    {
        return 0;
    }
    m->inited = 1;
    m->state = 0;
    m->seconds = 0;
    return 1;
}

EXPORT void SetBitRate(int num, int bitRate)
{
    Module *m = Get(num);
    if (m != NULL)
    {
        m->bitRate = bitRate;
    }
}

EXPORT int SetCamera(int num, int camera)
{
    Module *m = Get(num);
    if (m == NULL)
    {
        return 0;
    }
    m->camera = camera;
    return 1;
}

EXPORT void SetRecordFileName(int num, const char *fileName)
{
    Module *m = Get(num);
    if (m != NULL && fileName != NULL)
    {
        snprintf(m->fileName, sizeof(m->fileName), "%s", fileName);
    }
}

EXPORT void SetMixFilter(int num, const char *filter)
{
    Module *m = Get(num);
    if (m != NULL && filter != NULL)
    {
        snprintf(m->mixFilter, sizeof(m->mixFilter), "%s", filter);
    }
}

EXPORT void SetMicPattern(int num, int pattern, int micNum)
{
    Module *m = Get(num);
    if (m != NULL)
    {
        m->micPattern = pattern;
        m->micNum = micNum;
    }
}

EXPORT void SetRecordXYWH(int num, int x, int y, int w, int h)
{
    Module *m = Get(num);
    if (m != NULL)
    {
        m->x = x;
        m->y = y;
        m->w = w;
        m->h = h;
    }
}

EXPORT int SetRecordFixSize(int num, int w, int h)
{
    Module *m = Get(num);
    if (m == NULL || w <= 0 || h <= 0)
    {
        return 0;
    }
    m->fixW = w;
    m->fixH = h;
    return 1;
}

EXPORT void SetRecordAttr(int num, int isRtmp, int frameRate, int isVideo, int isSound, int isMicro, int secondaryScreen)
{
    Module *m = Get(num);
    if (m != NULL)
    {
        m->isRtmp = isRtmp;
        m->frameRate = frameRate;
        m->isVideo = isVideo;
        m->isSound = isSound;
        m->isMicro = isMicro;
        m->secondaryScreen = secondaryScreen;
    }
}

EXPORT int StartRecord(int num)
{
    Module *m = Get(num);
    if (m == NULL || !m->inited || m->state != 0 || m->fileName[0] == '\0')
    {
        Log2("StartRecord refused", num);
        return 0;
    }
    m->state = 1;
    m->seconds = 0;
    m->started = time(NULL);
    Log2("StartRecord", num);
    return 1;
}

/* 暂停（from 1 到 2）或继续（from 2 到 1），暂停时累计本段时长 */
static int Switch(int num, int from, const char *what)
{
    Module *m = Get(num);
    if (m == NULL || m->state != from)
    {
        return 0;
    }
    if (from == 1)
    {
        m->seconds += difftime(time(NULL), m->started);
    }
    else
    {
        m->started = time(NULL);
    }
    m->state = 3 - from;
    Log2(what, num);
    return 1;
}

EXPORT int PauseRecord(int num)
{
    return Switch(num, 1, "PauseRecord");
}

EXPORT int ContinueRecord(int num)
{
    return Switch(num, 2, "ContinueRecord");
}

EXPORT int FinishRecord(int num)
{
    Module *m = Get(num);
    FILE *f;
    if (m == NULL || m->state == 0)
    {
        return 0;
    }
    if (m->state == 1)
    {
        m->seconds += difftime(time(NULL), m->started);
    }
    m->state = 0;
    f = fopen(m->fileName, "wb");
    if (f == NULL)
    {
        Log2("FinishRecord cannot write file", num);
        return 0;
    }
    fprintf(f, "AudioVideoProc stand-in recording\n");
    fprintf(f, "area %d,%d %dx%d size %dx%d\n", m->x, m->y, m->w, m->h, m->fixW, m->fixH);
    fprintf(f, "frameRate %d bitRate %d camera %d video %d sound %d micro %d micPattern %d\n",
            m->frameRate, m->bitRate, m->camera, m->isVideo, m->isSound, m->isMicro, m->micPattern);
    fprintf(f, "mix %s\n", m->mixFilter);
    fprintf(f, "seconds %.0f\n", m->seconds);
    fclose(f);
    Log2("FinishRecord", num);
    return 1;
}

EXPORT void FinishCapForCallBack(int capNum)
{
    /* 替身不打开相机采集，没有要释放的 */
    Log2("FinishCapForCallBack", capNum);
}
