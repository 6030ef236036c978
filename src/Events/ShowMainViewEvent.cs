/*
 * Message classes sent through the event aggregator. Publish matches by the compile-time message
 * type, so each class acts as its own channel. The empty classes carry no data and only signal an
 * action, while the others carry the values their handlers need.
 */
namespace wellevia.Events
{
    internal class ShowMainViewEvent
    {
        public ShowMainViewEvent() { }
    }

    internal class LoadDataEvent
    {
        public LoadDataEvent() { }
    }

    internal class SaveDataEvent
    {
        public SaveDataEvent() { }
    }

    internal class OpenHelpEvent
    {
        /// <summary>
        /// Section defaults to an empty string when the caller gives none.
        /// </summary>
        internal OpenHelpEvent(string section = "")
        {
            Section = section;
        }

        internal string Section { get; }
    }

    internal class TabChangedEvent
    {
        internal TabChangedEvent(Enums.TabType tabType)
        {
            TabType = tabType;
        }

        internal Enums.TabType TabType { get; }
    }

    internal class SetBusyStateEvent(bool isBusy)
    {
        internal bool IsBusy { get; } = isBusy;
    }

    internal class ProcessArgsEvent(string[] args)
    {
        internal string[] Args { get; } = args;
    }

    /// <summary>
    /// ViewModel is typed object, so handlers must cast it themselves.
    /// </summary>
    internal class ModalOpenEvent
    {
        public ModalOpenEvent(object viewModel)
        {
            ViewModel = viewModel;
        }

        public object ViewModel { get; }
    }

    internal class ModalCloseEvent
    {
        /// <summary>
        /// Result defaults to false when a modal is closed without stating one.
        /// </summary>
        public ModalCloseEvent(object viewModel, bool result = false)
        {
            ViewModel = viewModel;
            Result = result;
        }

        public object ViewModel { get; }
        public bool Result { get; }
    }

    internal class AccentColorChanged
    {
        internal AccentColorChanged(string hexColor)
        {
            HexColor = hexColor;
        }

        public string HexColor { get; }
    }

    internal class ThemeChanged
    {
        internal ThemeChanged(bool isDarkMode)
        {
            IsDarkMode = isDarkMode;
        }

        public bool IsDarkMode { get; }
    }

    internal class TitlebarMessageEvent
    {
        internal TitlebarMessageEvent(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    internal class SetRenderingModeEvent
    {
        internal SetRenderingModeEvent(bool useGpu)
        {
            UseGpu = useGpu;
        }

        public bool UseGpu { get; }
    }

    /// <summary>
    /// Carries the source and target file paths and language codes together, in the shape
    /// TranslateCmd takes.
    /// </summary>
    internal class TranslateOptions
    {
        internal TranslateOptions(string sourceFile, string targetFile, string sourceCode, string targetCode)
        {
            SourceFile = sourceFile;
            TargetFile = targetFile;
            SourceCode = sourceCode;
            TargetCode = targetCode;
        }

        public string SourceFile { get; }
        public string TargetFile { get; }
        public string SourceCode { get; }
        public string TargetCode { get; }
    }
}
