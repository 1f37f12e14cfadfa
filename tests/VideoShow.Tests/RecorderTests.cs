/*
 * Checks the recorder's handling of global events, and checks its language dictionaries against
 * source files read from the VideoShow2 folder. Luping instances are made without running the
 * constructor, and then Load is called; the tests rely on Load to hook the global record events.
 * taskrecordnum is static and shared by every instance, so each test sees whatever value an
 * earlier test left.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using VideoShow2.Events;
using VideoShow2.Services.LuPing;
using Xunit;

namespace VideoShow.Tests
{
    public class RecorderTests
    {
        /// <summary>
        /// CallerFilePath fills in this source file's path at compile time. Src therefore resolves
        /// relative to the source tree, not to the test output folder.
        /// </summary>
        private static string Here([CallerFilePath] string path = "") => path;

        private static readonly string Src = Path.Combine(Path.GetDirectoryName(Here()), "..", "..", "VideoShow2");

        [Theory]
        [InlineData("zh-CN")]
        [InlineData("en")]
        public void LangProviderKeys_AreInDictionary(string lang)
        {
            // Collects each distinct key that LangProvider.cs reads, by matching the literal text
            // langRes["..."].
            var used = Regex.Matches(File.ReadAllText(Path.Combine(Src, "Lang", "LangProvider.cs")), "langRes\\[\"([^\"]+)\"\\]")
                .Select(m => m.Groups[1].Value).Distinct().ToList();
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            // The dictionary keys are the x:Key attributes of the XAML root's direct child
            // elements.
            var keys = XDocument.Load(Path.Combine(Src, "Lang", "Langxaml", lang + ".xaml")).Root.Elements()
                .Select(e => (string)e.Attribute(x + "Key")).ToHashSet();
            // NotEmpty guards against the regex matching nothing, which would let the next check
            // pass with no keys checked.
            Assert.NotEmpty(used);
            Assert.Empty(used.Where(k => !keys.Contains(k)));
        }

        // Luping's constructor reads Application.Current (WPF), so its handlers are reached on an uninitialised instance.
        private static Luping LoadedLuping()
        {
            var luping = (Luping)RuntimeHelpers.GetUninitializedObject(typeof(Luping));
            luping.Load();
            return luping;
        }

        [Fact]
        public void RecordBarCodes_SetDoworkTask_PauseContinueStop()
        {
            var luping = LoadedLuping();
            GlobalEvents.RaiseGlobalEvent_Record(this, 1);
            Assert.Equal(2, Luping.taskrecordnum);   // PauseRecord
            GlobalEvents.RaiseGlobalEvent_Record(this, 2);
            Assert.Equal(3, Luping.taskrecordnum);   // ContinueRecord
            GlobalEvents.RaiseGlobalEvent_Record(this, 3);
            Assert.Equal(4, Luping.taskrecordnum);   // FinishRecord
        }

        [Fact]
        public void StartDuringWorkersFirstDelay_IsNotOverwrittenWithIdle()
        {
            var luping = LoadedLuping();
            Luping.taskrecordnum = 0;   // as Inits leaves it
            // Dowork is private. CreateDelegate binds it to this instance so that Task.Run can run
            // it.
            var dowork = typeof(Luping).GetMethod("Dowork", BindingFlags.Instance | BindingFlags.NonPublic).CreateDelegate<Action>(luping);
            var worker = Task.Run(dowork);
            // The 10 ms pause places the start request inside the worker's first delay, which is
            // the case this test covers.
            Thread.Sleep(10);
            Luping.taskrecordnum = 1;   // StartRecord
            // The native recorder (a Windows DLL) does not load here, so a worker that takes up the start ends at its first native call.
            var ended = Assert.Throws<AggregateException>(() => worker.Wait(TimeSpan.FromSeconds(5)));
            // A DllNotFoundException shows that the worker went on to start recording instead of
            // resetting the state to idle.
            Assert.IsType<DllNotFoundException>(ended.InnerException);
        }

        [Theory]
        [InlineData(0, true, false)]
        [InlineData(1, false, true)]
        [InlineData(2, true, true)]
        public void AudioSourceCodes_SetSoundAndMicro(int code, bool voice, bool mic)
        {
            var luping = LoadedLuping();
            GlobalEvents.RaiseGlobalEvent_UpdateRecord(this, code);
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            // The private fields are read by reflection. Code 0 must set only isVoice, 1 only
            // isMai, and 2 both.
            Assert.Equal(voice, (bool)typeof(Luping).GetField("isVoice", flags).GetValue(luping));
            Assert.Equal(mic, (bool)typeof(Luping).GetField("isMai", flags).GetValue(luping));
        }
    }
}
