// Stand-in for the UIKit framework of the iOS host: UIApplication.Main starts the app as iOS would
// (delegate, FinishedLaunching), and a key window with a root view controller exists. Views, alerts
// and buttons keep their state but show nothing: the game draws through MonoGame here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace UIKit
{
    public class UIApplication : NSObject
    {
        /// <summary>The library that the binding's P/Invokes name for the Objective-C runtime.</summary>
        const string LibObjc = "/usr/lib/libobjc.dylib";
        /// <summary>The objc stand-in, built from stubs/iOS/objc/objcstub.c next to this assembly.</summary>
        const string LibObjcStub = "libobjcstub.so";

        static readonly HashSet<Assembly> resolvedAssemblies = new HashSet<Assembly>();
        static UIApplication shared;

        public static UIApplication SharedApplication => System.Threading.LazyInitializer.EnsureInitialized(ref shared, () => new UIApplication());

        public UIWindow KeyWindow { get; } = new UIWindow { RootViewController = new UIViewController() };

        /// <summary>
        /// The host's part of a start: the app delegate is created and FinishedLaunching called.
        /// The game's loop runs inside it (MonoGame's Run blocks), so this returns when it ends.
        /// </summary>
        public static void Main(string[] args, Type principalClass, Type delegateClass)
        {
            if (delegateClass == null)
                throw new ArgumentNullException(nameof(delegateClass));

            // The delegate's assembly P/Invokes the objc runtime: point it at the stand-in first.
            ResolveObjcRuntime(delegateClass.Assembly);
            // An iOS app always has its Documents folder (what SpecialFolder.Personal names there).
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);

            if (principalClass != null)
                shared = (UIApplication)Activator.CreateInstance(principalClass, true);
            var app = SharedApplication;
            var appDelegate = (UIApplicationDelegate)Activator.CreateInstance(delegateClass, true);
            // The touch screen: the window's mouse reaches the game as a finger.
            TouchScreen.Attach();
            appDelegate.FinishedLaunching(app, null);
        }

        static void ResolveObjcRuntime(Assembly assembly)
        {
            lock (resolvedAssemblies)
            {
                if (!resolvedAssemblies.Add(assembly))
                    return;
            }
            var stubPath = Path.Combine(Path.GetDirectoryName(typeof(UIApplication).Assembly.Location) ?? AppContext.BaseDirectory, LibObjcStub);
            NativeLibrary.SetDllImportResolver(assembly, (name, asm, searchPath) =>
                name == LibObjc ? NativeLibrary.Load(stubPath) : IntPtr.Zero);

            // The app's binding assemblies (those built on these frameworks) P/Invoke it as well.
            var frameworks = typeof(UIApplication).Assembly.GetName().Name;
            foreach (var reference in assembly.GetReferencedAssemblies())
            {
                var referenced = Assembly.Load(reference);
                if (Array.Exists(referenced.GetReferencedAssemblies(), r => r.Name == frameworks))
                    ResolveObjcRuntime(referenced);
            }
        }

        /// <summary>Ends a background task. The stand-in host grants no background time, so no
        /// task is running.</summary>
        public void EndBackgroundTask(nint taskId)
        {
        }
    }

    public class UIApplicationDelegate : NSObject
    {
        public virtual bool FinishedLaunching(UIApplication application, NSDictionary launchOptions)
        {
            return true;
        }

        public virtual void DidEnterBackground(UIApplication application)
        {
        }

        public virtual void WillEnterForeground(UIApplication application)
        {
        }
    }

    public struct UIEdgeInsets
    {
        public double Top;
        public double Left;
        public double Bottom;
        public double Right;
    }

    public class UIColor : NSObject
    {
        UIColor(double red, double green, double blue, double alpha)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        internal double Red { get; }
        internal double Green { get; }
        internal double Blue { get; }
        internal double Alpha { get; }

        public static UIColor Black { get; } = new UIColor(0, 0, 0, 1);
        public static UIColor White { get; } = new UIColor(1, 1, 1, 1);
    }

    public class UIView : NSObject
    {
        readonly List<UIView> subviews = new List<UIView>();

        public UIView()
        {
        }

        public UIView(CGRect frame)
        {
            Frame = frame;
        }

        public CGRect Frame { get; set; }

        /// <summary>The frame in the view's own coordinates.</summary>
        public CGRect Bounds => new CGRect(0, 0, Frame.Width, Frame.Height);

        public UIColor BackgroundColor { get; set; }

        public UIView Superview { get; private set; }

        public void AddSubview(UIView view)
        {
            view.RemoveFromSuperview();
            subviews.Add(view);
            view.Superview = this;
        }

        public void RemoveFromSuperview()
        {
            if (Superview == null)
                return;
            Superview.subviews.Remove(this);
            Superview = null;
        }
    }

    /// <summary>The key window: no screen notch here, so the safe area insets are zero.</summary>
    public class UIWindow : UIView
    {
        public UIViewController RootViewController { get; set; }

        public UIEdgeInsets SafeAreaInsets => default;
    }

    public class UIViewController : NSObject
    {
        UIView view;
        UIViewController presented;
        UIViewController presenting;

        public UIView View => view ??= new UIView();

        public void PresentViewController(UIViewController viewControllerToPresent, bool animated, Action completionHandler)
        {
            presented = viewControllerToPresent;
            viewControllerToPresent.presenting = this;
            completionHandler?.Invoke();
        }

        /// <summary>Dismisses the controller this one presents, or, if it presents none, itself
        /// from the controller that presented it.</summary>
        public void DismissViewController(bool animated, Action completionHandler)
        {
            var owner = presented != null ? this : presenting;
            if (owner?.presented != null)
            {
                owner.presented.presenting = null;
                owner.presented = null;
            }
            completionHandler?.Invoke();
        }
    }

    public enum UIControlState : ulong
    {
        Normal = 0,
    }

    [Flags]
    public enum UIControlEvent : ulong
    {
        TouchUpInside = 1 << 6,
    }

    public class UIButton : UIView
    {
        readonly Dictionary<UIControlState, string> titles = new Dictionary<UIControlState, string>();
        readonly Dictionary<UIControlState, UIColor> titleColors = new Dictionary<UIControlState, UIColor>();
        readonly List<(NSObject target, Selector action, UIControlEvent events)> targets = new List<(NSObject, Selector, UIControlEvent)>();

        public void SetTitle(string title, UIControlState forState)
        {
            titles[forState] = title;
        }

        public void SetTitleColor(UIColor color, UIControlState forState)
        {
            titleColors[forState] = color;
        }

        public void AddTarget(NSObject target, Selector sel, UIControlEvent events)
        {
            targets.Add((target, sel, events));
        }
    }

    /// <summary>A web view: it keeps the request it was asked to load (no browser here).</summary>
    public class UIWebView : UIView
    {
        public UIWebView(CGRect frame) : base(frame)
        {
        }

        internal NSUrlRequest Request { get; private set; }

        public void LoadRequest(NSUrlRequest r)
        {
            Request = r;
        }
    }

    public enum UIKeyboardType : long
    {
        ASCIICapable = 1,
    }

    public enum UITextAutocorrectionType : long
    {
        No = 1,
    }

    public enum UITextAutocapitalizationType : long
    {
        AllCharacters = 3,
    }

    public delegate bool UITextFieldChange(UITextField textField, NSRange range, string replacementString);

    public class UITextField : UIView
    {
        public UIKeyboardType KeyboardType { get; set; }
        public UITextAutocorrectionType AutocorrectionType { get; set; }
        public UITextAutocapitalizationType AutocapitalizationType { get; set; }
        public string Text { get; set; } = "";
        public UITextFieldChange ShouldChangeCharacters { get; set; }

        /// <summary>Selects the whole text (nothing is shown, so nothing to do).</summary>
        public void SelectAll(NSObject sender)
        {
        }
    }

    public enum UIAlertViewStyle : long
    {
        Default = 0,
        PlainTextInput = 2,
    }

    public class UIButtonEventArgs : EventArgs
    {
        internal UIButtonEventArgs(nint buttonIndex)
        {
            ButtonIndex = buttonIndex;
        }

        public nint ButtonIndex { get; }
    }

    /// <summary>
    /// An alert. Shown, it raises Presented; with nobody at a screen to press a button it is never
    /// dismissed, so Dismissed is not raised.
    /// </summary>
    public class UIAlertView : UIView
    {
        readonly List<string> buttons = new List<string>();
        readonly UITextField textField = new UITextField();

        public string Title { get; set; }
        public string Message { get; set; }
        public UIAlertViewStyle AlertViewStyle { get; set; }

        public event EventHandler<UIButtonEventArgs> Dismissed;
        public event EventHandler Presented;

        /// <summary>Adds a button and gives its index.</summary>
        public nint AddButton(string title)
        {
            buttons.Add(title);
            return buttons.Count - 1;
        }

        /// <summary>The text field at textFieldIndex: a plain-text-input alert has one, index 0.</summary>
        public UITextField GetTextField(nint textFieldIndex)
        {
            if (AlertViewStyle != UIAlertViewStyle.PlainTextInput || textFieldIndex != 0)
                throw new ArgumentOutOfRangeException(nameof(textFieldIndex), "textFieldIndex (" + textFieldIndex + ") is outside of the bounds of the array of text fields");
            return textField;
        }

        public void Show()
        {
            Presented?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The device: the system version is that of the machine this runs on.</summary>
    public class UIDevice : NSObject
    {
        public static UIDevice CurrentDevice { get; } = new UIDevice();

        public bool CheckSystemVersion(int major, int minor)
        {
            var version = Environment.OSVersion.Version;
            return version.Major > major || (version.Major == major && version.Minor >= minor);
        }
    }
}
