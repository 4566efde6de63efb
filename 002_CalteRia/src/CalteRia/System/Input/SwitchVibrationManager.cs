/*
 * Keeps one process-wide instance that loads vibration data once. Init reads the
 * SwitchVibrationSettings content for the list of entries, sizes the data array to that count,
 * then fills each slot from one binary file of length-prefixed records; once IsInitialized is set,
 * later Init calls return early.
 */
using System.IO;
using CalteRia.Context;

namespace CalteRia.System.Input
{
    public class SwitchVibrationManager
    {
        public const string VIBRATION_SETTINGS = "Vibrations\\VibrationSettings";

        static readonly SwitchVibrationManager ms_singleton;
        SwitchVibrationData[] m_vibrations;

        static SwitchVibrationManager()
        {
            ms_singleton = new SwitchVibrationManager();
        }

        SwitchVibrationManager()
        {
        }

        public static SwitchVibrationManager Singleton { get { return ms_singleton; } }
        public bool IsInitialized { get; private set; }

        public void Init()
        {
            if (IsInitialized)
                return;

            //load vibration settings
            var vibr_settings = ContextManager.Singleton.LoadContent<SwitchVibrationSettings>(VIBRATION_SETTINGS, true, false);

            m_vibrations = new SwitchVibrationData[vibr_settings.Vibrations.Count];

            if (vibr_settings.Vibrations.Count > 0)
            {
                // open file contents
                var vibrPath = string.Empty;
                // In raw data mode Vibrations.pbn is read directly from under the content root;
                // otherwise the content manager resolves the path and ".pbn" is appended.
                if (ParisContentManager.RawDataMode)
                {
                    vibrPath = Path.Combine(ContextManager.Singleton.GlobalContentManager.RootDirectory, "Vibrations", "Vibrations.pbn");
                }
                else
                {
                    vibrPath = ContextManager.Singleton.GlobalContentManager.GetFilePath(Path.Combine("Vibrations", "Vibrations")) + ".pbn";
                }

                using(FileStream fileStream = File.OpenRead(vibrPath))
                {
                    using (BinaryReader reader = new BinaryReader(fileStream))
                    {
                        // Records are read in the order of the settings list, so slot i holds the
                        // bytes for Vibrations[i]; each record is a 32-bit length followed by that
                        // many bytes.
                        for (int i = 0; i < vibr_settings.Vibrations.Count; i++)
                        {
                            int length = reader.ReadInt32();
                            m_vibrations[i].Data = reader.ReadBytes(length);
                        }
                    }
                }
            }

            IsInitialized = true;
        }
    }
}
