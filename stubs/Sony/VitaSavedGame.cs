// Stand-in for the PS Vita saved-game plugin (Sony.Vita.SavedGame): no memory card here, so each slot is kept in a file under Application.persistentDataPath (beside PlayerPrefs) and a second run finds it; a save or load completes, with its event, at the next Main.Update().
#pragma warning disable CS0067 // events only a device would raise
using System;
using System.IO;
using UnityEngine;

namespace Sony.Vita.SavedGame.Messages
{
    public struct PluginMessage
    {
        public string type;
        public string Text;
        public int Int;
    }
}

namespace Sony.Vita.SavedGame
{
    using Sony.Vita.SavedGame.Messages;

    /// <summary>0 is "no error".</summary>
    public enum ErrorCode { E_NOT_INITIALIZED = 1 }

    public struct ResultCode
    {
        public string className;
        public ErrorCode lastError;
        public int lastErrorSCE;
    }

    public static class Main
    {
        public static event Action<PluginMessage> OnLog, OnLogWarning, OnLogError;

        public static void Initialise() { }

        public static void Update() { SaveLoad.Complete(); }
    }

    public static class SaveLoad
    {
        public class SavedGameSlotParams
        {
            public string title, subTitle, detail, iconPath;
        }

        public enum ControlFlags { NOSPACE_DIALOG_CONTINUABLE = 1 }

        public static event Action<PluginMessage> OnGameSaved, OnGameLoaded, OnCanceled, OnSaveError, OnLoadError, OnLoadNoData;

        static Action s_pending;
        static byte[] s_loaded;

        public static bool IsBusy { get { return s_pending != null; } }

        public static void SetEmptySlotIconPath(string path) { }

        public static void SetSlotCount(int count) { }

        /// <summary>A slot never written answers OnLoadNoData.</summary>
        public static void AutoLoadGame(int slot)
        {
            s_pending = () =>
            {
                if (File.Exists(SlotPath(slot)))
                {
                    s_loaded = File.ReadAllBytes(SlotPath(slot));
                    OnGameLoaded?.Invoke(Message("OnGameLoaded", slot));
                }
                else
                {
                    s_loaded = null;
                    OnLoadNoData?.Invoke(Message("OnLoadNoData", slot));
                }
            };
        }

        public static byte[] GetLoadedGame() { return s_loaded; }

        /// <summary>The bytes are taken at the call, as the device would copy them.</summary>
        public static void AutoSaveGame(byte[] data, int slot, SavedGameSlotParams slotParams, ControlFlags flags)
        {
            byte[] copy = data == null ? new byte[0] : (byte[])data.Clone();
            s_pending = () =>
            {
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllBytes(SlotPath(slot), copy);
                OnGameSaved?.Invoke(Message("OnGameSaved", slot));
            };
        }

        public static void GetLastError(out ResultCode result) { result = new ResultCode { className = "SaveLoad" }; }

        internal static void Complete()
        {
            Action a = s_pending;
            s_pending = null;
            if (a != null) a();
        }

        static string SlotPath(int slot) { return Path.Combine(Application.persistentDataPath, "SavedGame" + slot + ".bin"); }

        static PluginMessage Message(string type, int slot)
        {
            return new PluginMessage { type = type, Text = type + " slot " + slot, Int = slot };
        }
    }
}
