// Stand-in for the PS Vita common dialog plugin (Sony.Vita.Dialog): no screen here, so a dialog stays open until the next Main.Update(), then closes with the dismissing answer (NO, OK, or the last of three buttons).
#pragma warning disable CS0067 // events only a device would raise
using System;

namespace Sony.Vita.Dialog.Messages
{
    public struct PluginMessage
    {
        public string type;
        public string Text;
        public int Int;
    }
}

namespace Sony.Vita.Dialog
{
    using Sony.Vita.Dialog.Messages;

    public static class Main
    {
        public static event Action<PluginMessage> OnLog, OnLogWarning, OnLogError;

        public static void Initialise() { }

        public static void Update() { Common.Close(); }
    }

    public static class Common
    {
        public enum EnumCommonDialogResult { OK, YES, NO, BUTTON1, BUTTON2, BUTTON3 }
        public enum EnumUserMessageType { YES_NO }
        public enum EnumSystemMessageType { EMPTY_STORE }

        public static event Action<PluginMessage> OnGotDialogResult;

        static EnumCommonDialogResult s_answer, s_result;

        public static bool IsDialogOpen { get; private set; }

        public static void ShowUserMessage(EnumUserMessageType type, bool infoBar, string message) { Open(EnumCommonDialogResult.NO); }

        public static void ShowUserMessage3Button(bool infoBar, string message, string button1, string button2, string button3) { Open(EnumCommonDialogResult.BUTTON3); }

        public static void ShowSystemMessage(EnumSystemMessageType type, bool infoBar, int value) { Open(EnumCommonDialogResult.OK); }

        public static EnumCommonDialogResult GetResult() { return s_result; }

        static void Open(EnumCommonDialogResult answer)
        {
            s_answer = answer;
            IsDialogOpen = true;
        }

        internal static void Close()
        {
            if (!IsDialogOpen) return;
            IsDialogOpen = false;
            s_result = s_answer;
            OnGotDialogResult?.Invoke(new PluginMessage { type = "OnGotDialogResult", Text = s_result.ToString() });
        }
    }
}
