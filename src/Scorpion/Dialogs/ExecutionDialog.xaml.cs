/*
 * Runs one asynchronous action inside a WPF window, showing a waiting state first and then a
 * completed, error or no-action state. Callers call SetAction before the window is shown.
 * OnSourceInitialized then starts the action, passing the window itself as the progress sink and a
 * new cancellation token. Report makes the progress bar visible and copies the progress values
 * into it, and the cancel button signals that token. On success the window shows the completed
 * title for one second and then closes, and an exception leaves its message on screen until OK is
 * pressed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Scorpion.Lib;

namespace Scorpion.Dialogs {
    /// <summary>
    /// Interaction logic for ExecutionDialog.xaml
    /// </summary>
    public partial class ExecutionDialog : Window, IProgress<ProgressEventArgs> {
        #region Fields
        /// <summary>
        /// Set only by SetAction, and null until then, in which case the dialog shows the no-action
        /// state instead of running anything.
        /// </summary>
        private Func<IProgress<ProgressEventArgs>, CancellationToken, Task> _action;
        private string _waitTitle;
        private string _completeTitle;
        private string _errorTitle;
        /// <summary>
        /// Created just before the action starts and null before that, so a cancel click that comes
        /// earlier does nothing.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        #endregion

        #region Constructors
        public ExecutionDialog() {
            InitializeComponent();
        }
        #endregion

        #region Event handlers
        private void beginWindowMoving(object sender, MouseButtonEventArgs e) {
            DragMove();
        }

        private void okButton_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Cancelling only raises the token, so the action stops only where it checks that token.
        /// </summary>
        private void cancelButton_Click(object sender, RoutedEventArgs e) {
            if(_cancellationTokenSource != null) {
                _cancellationTokenSource.Cancel();
            }
        }
        #endregion

        #region Private methods
        private void onWaiting() {
            this.waitingIcon.Visibility = Visibility.Visible;
            this.completeIcon.Visibility = Visibility.Collapsed;
            this.errorIcon.Visibility = Visibility.Collapsed;
            this.messageBlock.Visibility = Visibility.Collapsed;
            this.progressBar.Visibility = Visibility.Collapsed;
            this.okButton.Visibility = Visibility.Collapsed;
            this.cancelButton.Visibility = Visibility.Visible;

            this.titleBlock.Text = _waitTitle;
        }

        private async Task onCompleted() {
            // This branch runs only when the action returns normally after a cancel request; if it
            // throws OperationCanceledException instead, the catch in OnSourceInitialized shows
            // the error state.
            if(_cancellationTokenSource != null && _cancellationTokenSource.IsCancellationRequested) {
                Close();
                return;
            }

            this.waitingIcon.Visibility = Visibility.Collapsed;
            this.completeIcon.Visibility = Visibility.Visible;
            this.errorIcon.Visibility = Visibility.Collapsed;
            this.messageBlock.Visibility = Visibility.Collapsed;
            this.okButton.Visibility = Visibility.Visible;
            this.cancelButton.Visibility = Visibility.Collapsed;

            this.titleBlock.Text = _completeTitle;

            // Await resumes on the UI thread, so Close is called there about one second later
            // unless OK has already closed the window.
            await Task.Delay(1000);

            Close();
        }

        private void onError(Exception ex) {
            this.waitingIcon.Visibility = Visibility.Collapsed;
            this.completeIcon.Visibility = Visibility.Collapsed;
            this.errorIcon.Visibility = Visibility.Visible;
            this.messageBlock.Visibility = Visibility.Visible;
            this.okButton.Visibility = Visibility.Visible;
            this.cancelButton.Visibility = Visibility.Collapsed;

            this.titleBlock.Text = _errorTitle;
            this.messageBlock.Text = ex.Message;
        }

        private void noAction() {
            this.waitingIcon.Visibility = Visibility.Collapsed;
            this.completeIcon.Visibility = Visibility.Visible;
            this.errorIcon.Visibility = Visibility.Collapsed;
            this.messageBlock.Visibility = Visibility.Collapsed;
            this.okButton.Visibility = Visibility.Visible;
            this.cancelButton.Visibility = Visibility.Collapsed;

            this.titleBlock.Text = "No action";
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Runs when the window handle is created during Show or ShowDialog, so the action starts
        /// then. The handler is async void, so it returns to WPF at the first await while the
        /// action keeps running.
        /// </summary>
        protected async override void OnSourceInitialized(EventArgs e) {
            base.OnSourceInitialized(e);

            if(_action == null) {
                noAction();
            } else {
                this.onWaiting();

                try {
                    _cancellationTokenSource = new CancellationTokenSource();
                    // Report sets the controls directly, so the action must call it on the UI
                    // thread.
                    await _action(this, _cancellationTokenSource.Token);
                    await this.onCompleted();
                } catch(Exception ex) {
                    this.onError(ex);
                }
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Only the action is checked; null titles are stored as given.
        /// </summary>
        public void SetAction(Func<IProgress<ProgressEventArgs>, CancellationToken, Task> action, string waitTitle, string completeTitle, string errorTitle) {
            if(action == null) {
                throw new ArgumentNullException(nameof(action));
            }

            _action = action;
            _waitTitle = waitTitle;
            _completeTitle = completeTitle;
            _errorTitle = errorTitle;
        }
        #endregion

        #region Public Interface Methods IProgress<ProgressEventArgs>
        public void Report(ProgressEventArgs value) {
            // With Marquee true the bar animates and ignores Value; otherwise Min 0, Max 10 and
            // Value 5 show a half-full bar.
            this.progressBar.IsIndeterminate = value.Marquee;
            this.progressBar.Minimum = (double)value.Min;
            this.progressBar.Maximum = (double)value.Max;
            this.progressBar.Value = (double)value.Value;
            this.progressBar.Visibility = Visibility.Visible;
        }
        #endregion
    }
}
