using System;
using System.Threading;
using DorbeRixLibraries.Views;
using static DorbeRixLibraries.Constants;

namespace DorbeRixLibraries.Utils
{
    /// <summary>Thrown by AbortHandler.CheckIfMayContinue once the user aborted the long process.</summary>
    public class TerminateLongProcessException : Exception
    {
        public TerminateLongProcessException() : base("Le processus a été interrompu par l'utilisateur.")
        {
        }
    }

    /// <summary>
    /// A long robot process with its progress window ("blue view") and abort button. The long work
    /// calls RefreshBlueViewWithNewData for each step and CheckIfMayContinue where it may stop;
    /// ResultSuccessEnding closes the window (calling it again does nothing).
    /// </summary>
    public class AbortHandler
    {
        private readonly UiWindowThread _ui = new UiWindowThread();
        private readonly string _message;
        private static int _abortCount;
        private volatile bool _isAborted;

        public RibbonItemsTorbeLorAssistant ItemsTorbeLor { get; set; }
        public SixViewFamilyNamingHelper NamingHelper { get; set; }
        public bool IsAbortButtonVisible { get; private set; }
        /// <summary>How many long processes the user aborted so far: a bulk run stops when it grows.</summary>
        public static int AbortCount => Volatile.Read(ref _abortCount);
        public string CurrentStepText { get; private set; } = "";

        public AbortHandler(RibbonItemsTorbeLorAssistant itemsTorbeLor, bool isAbortable, string message = "")
        {
            ItemsTorbeLor = itemsTorbeLor;
            IsAbortButtonVisible = isAbortable;
            _message = message ?? "";
            _ui.Start(CreateWindow);
        }

        public string Title => RibbonItemsNameFr.TryGetValue(ItemsTorbeLor, out var fr) ? $"TorbeLor - {fr}" : "TorbeLor";

        public string Message =>
            !string.IsNullOrEmpty(_message) ? _message : NamingHelper?.MessageForLongProcessView(ItemsTorbeLor) ?? "";

        /// <summary>Called by the abort button (from the window's thread).</summary>
        public void Abort()
        {
            if (!_isAborted) Interlocked.Increment(ref _abortCount);
            _isAborted = true;
        }

        public void CheckIfMayContinue()
        {
            if (!_isAborted) return;
            ResultSuccessEnding();
            throw new TerminateLongProcessException();
        }

        /// <summary>One more step done: the element just handled (its kind and name) and the kind of the next one.</summary>
        public void RefreshBlueViewWithNewData(ViewSixVType doneViewType, string doneName, ViewSixVType nextViewType)
        {
            var next = ViewSixVTypeNames.Fr(nextViewType);
            CurrentStepText = $"{ViewSixVTypeNames.Fr(doneViewType)} {doneName}".Trim() +
                              (string.IsNullOrEmpty(next) ? "" : $" — suivant : {next}");
            if (_ui.IsShown) PushStateToWindow();
        }

        public void AbortBtnSetVisibilitySafe(bool visible = true)
        {
            IsAbortButtonVisible = visible;
            if (_ui.IsShown) PushStateToWindow();
        }

        public void ResultSuccessEnding()
        {
            _ui.Close();
        }

        private object CreateWindow()
        {
            return new ProgressWindow(Title, Message, 0, IsAbortButtonVisible, Abort);
        }

        private void PushStateToWindow()
        {
            var message = Message;
            var step = CurrentStepText;
            var visible = IsAbortButtonVisible;
            _ui.Post(w =>
            {
                var window = (ProgressWindow)w;
                window.SetTexts(message, step);
                window.SetAbortVisible(visible);
            });
        }
    }
}
