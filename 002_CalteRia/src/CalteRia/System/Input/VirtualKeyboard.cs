/*
 * A static front for an on-screen keyboard: ShowKeyboard forwards to a platform hook and stores
 * the callback that ValidateText later invokes with the entered text. As shown, the platform hooks
 * are empty and IsSupported reports false.
 */
using CalteRia.System.Localisation;

namespace CalteRia.System.Input
{
    public static class VirtualKeyboard
    {
        public delegate void ValidateTextInput(string text);

        private static ValidateTextInput _textValidationDelegate;
        private static void ValidateText(string text)
        {
            _textValidationDelegate?.Invoke(text);
        }

        public static void Init()
        {
            PlatformInit();
        }

        public static void ShowKeyboard(string previousText, uint maxChar, ValidateTextInput textInputValidation, string title = "")
        {
            PlatformShowKeyboard(previousText, maxChar, title);
            // Replaces any earlier callback; a null callback makes ValidateText do nothing.
            _textValidationDelegate = textInputValidation;
        }

        public static bool IsSupported
        {
            get
            {
                return false;
            }
        }

        private static void PlatformInit()
        {
        }

        private static void PlatformShowKeyboard(string previousText, uint maxChar, string title)
        {
        }

        public static void HideKeyboard()
        {
        }
    }
}
