using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using SytaTia.Resources;

namespace SytaTia
{
    public partial class MainWindow
    {
        private readonly CliOptions options;
        private CancellationTokenSource cancellation;
        private string downloadUrl;
        private string zipFolder;

        internal MainWindow(CliOptions options)
        {
            InitializeComponent();
            this.options = options;

            Title = Strings.IxtelinLogCollector;
            UpdateButton.Content = Strings.UpdateButton;
            SkipButton.Content = Strings.SkipButton;
            IssueOccuredOnText.Text = Strings.IssueOccuredOn;
            IssueDatePicker.SelectedDate = options.IssueDate;
            HourBox.Text = options.Hour.ToString();
            MinuteBox.Text = options.Minute.ToString("00");
            IncludeThxBox.Content = Strings.IncludeTHXLogs;
            IncludeThxBox.IsChecked = options.IncludeThx;
            IncludeMappingsBox.Content = Strings.IncludeMappingsLogs;
            IncludeMappingsBox.IsChecked = options.IncludeMappings;
            IfAskedByIxtelinText.Text = Strings.IfAskedByIxtelin;
            TermsTextRun.Text = Strings.TermsText;
            TermsLinkRun.Text = Strings.TermsLink;
            StartButton.Content = Strings.StartButton;
            CollectingLogsText.Text = Strings.CollectingLogs;
            CancelButton.Content = Strings.CancelButton;
            SuccessfulActionRun.Text = Strings.SuccessfulAction;
            CloseButton.Content = Strings.Close;

            CheckForUpdate();
        }

        /// <summary>
        /// Runs the network request off the UI thread. The continuation resumes on the UI thread,
        /// so the controls may be touched.
        /// </summary>
        private async void CheckForUpdate()
        {
            try
            {
                var update = await Task.Run(() => UpdateChecker.Check(ConfigurationManager.AppSettings["UpdateUrl"]));
                if (!update.IsNewer)
                    return;
                downloadUrl = update.DownloadUrl;
                NewVersionText.Text = string.Format(Strings.NewVersionAvailable, update.LatestVersion) + " " + Strings.DoYouWantToUpdate;
                UpdatePanel.Visibility = Visibility.Visible;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Every label is set once in the constructor, so switching language rebuilds the window.
        /// </summary>
        private void LanguageOption_Click(object sender, RoutedEventArgs e)
        {
            var culture = new CultureInfo((string)((FrameworkElement)sender).Tag);
            Strings.Culture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            // The new window is shown before this one closes. With WPF's default shutdown on last
            // window close, the order keeps the app running.
            new MainWindow(options).Show();
            Close();
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(downloadUrl);
        }

        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            UpdatePanel.Visibility = Visibility.Collapsed;
        }

        private void TermsLink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Strings.TermsLink);
        }

        /// <summary>
        /// Validates the form, stores it into the shared options and runs the collection off the UI
        /// thread.
        /// </summary>
        private async void StartButton_Click(object sender, RoutedEventArgs e)
        {
            int hour, minute;
            bool hourValid = int.TryParse(HourBox.Text, out hour) && hour >= 0 && hour <= 23;
            bool minuteValid = int.TryParse(MinuteBox.Text, out minute) && minute >= 0 && minute <= 59;
            // Checks run date, hour, minute in that order, and only the first error is shown.
            string error = IssueDatePicker.SelectedDate == null ? Strings.ValidationSelectDate
                : !hourValid ? Strings.ValidationHour
                : !minuteValid ? Strings.ValidationMinute
                : null;
            if (error != null)
            {
                MessageBox.Show(this, error, Strings.ValidationError);
                return;
            }

            // Reached only after validation, so SelectedDate has a value and hour/minute are in
            // range.
            options.IssueDate = IssueDatePicker.SelectedDate.Value;
            options.Hour = hour;
            options.Minute = minute;
            options.IncludeThx = IncludeThxBox.IsChecked == true;
            options.IncludeMappings = IncludeMappingsBox.IsChecked == true;
            FormPanel.Visibility = Visibility.Collapsed;
            ProgressPanel.Visibility = Visibility.Visible;
            cancellation = new CancellationTokenSource();
            // Created on the UI thread, so status callbacks from the worker are posted back to it.
            var progress = new Progress<string>(status => StatusText.Text = status);
            try
            {
                string zip = await Task.Run(() => LogCollector.Collect(options, Program.IxtelinFolder, progress, cancellation.Token));
                zipFolder = Path.GetDirectoryName(zip);
                SuccessfulActionText.Visibility = Visibility.Visible;
                ShowResult(Strings.SuccessfulLabel);
            }
            catch (OperationCanceledException)
            {
                ProgressPanel.Visibility = Visibility.Collapsed;
                FormPanel.Visibility = Visibility.Visible;
            }
            catch (CollectionFailedException ex)
            {
                ShowResult(Strings.FailedLabel + "\n" + ex.Message + "\n" + ex.Suggestion);
            }
            catch (Exception)
            {
                ShowResult(Strings.FailedLabel + "\n" + Strings.FailReason + "\n" + Strings.FailSuggestion);
            }
        }

        private void ShowResult(string text)
        {
            ResultText.Text = text;
            ProgressPanel.Visibility = Visibility.Collapsed;
            ResultPanel.Visibility = Visibility.Visible;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            StatusText.Text = Strings.CancellingStatus;
            // Cancellation is observed only between files, so a large file finishes copying first.
            cancellation.Cancel();
        }

        private void SuccessfulAction_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(zipFolder);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
