using System;
using System.Diagnostics;
using System.IO;
using SylaRa.Core.Commands;
using SylaRa.Core.Logging;
using SylaRa.Core.Extensions;
using SylaRa.Core.Extensions.Helper;
using SylaRa.Core.Models;
using SylaRa.WpfCore.Resources.Localization;

namespace SylaRa.WpfCore.Controls.Pages {
	
    /// <summary>
    /// Interaction logic for LogPageControl.xaml
    /// </summary>
    [PageOptions("Logs")]
    internal partial class LogPageControl {

        public LogPageControl(PageMangerModel model) {
            Model = model;

            // The view model shares the page's model, so settings changed on the page act on the
            // same core instance.
            ViewModel = new LogPageViewModel(model);

            RefreshCommand = new DelegateCommand(ExecuteRefreshCommand);
            OpenLogFolderCommand = new DelegateCommand(ExecuteOpenLogFolderCommand);
            OpenLogFileCommand = new DelegateCommand(ExecuteOpenLogFileCommand);

            // InitializeComponent creates FlowParagraph, so it must run before LoadCurrentLog,
            // which writes into it.
            InitializeComponent();
            // Set here: x:Static reaches public members only, and LangWpfCore is internal.
            RefreshButton.Content = LangWpfCore.R0009RefreshLog;
            OpenLogFolderButton.Content = LangWpfCore.R0002OpenLogFolder;
            OpenLogFileButton.Content = LangWpfCore.R0003OpenLogFile;
            LoadCurrentLog();
        }

        /// <summary>
        /// Leaves Model, ViewModel and the commands unset; only the model-taking constructor
        /// prepares a usable page.
        /// </summary>
        private LogPageControl() {
        }

        public LogPageViewModel ViewModel { get; private set; }

        public PageMangerModel Model { get; set; }

        public DelegateCommand RefreshCommand { get; private set; }
        public DelegateCommand OpenLogFolderCommand { get; private set; }
        public DelegateCommand OpenLogFileCommand { get; private set; }

        /// <summary>
        /// Load the current log from the file system and shows it on screen.
        /// </summary>
        private void LoadCurrentLog() {
            // Read log and text
            var logFile = Model.Core.Paths.LogFileName;

            string logText;
            // A missing file is reported as text in the viewer instead of throwing, so the page
            // still opens.
            if(File.Exists(logFile))
            {
                logText = FileHelper.ReadTextFromFile(logFile);
            }
            else
            {
                logText = "File '{0}' not found.".FormatInvariant(logFile);
            }

            // Clearing first makes a refresh replace the shown text rather than append to it.
            FlowParagraph.Inlines.Clear();
            FlowParagraph.Inlines.Add(logText);
        }

        /// <summary>
        /// Execute the refresh command.
        /// Triggers loading of the current log file.
        /// </summary>
        /// <param name="context">Context which is not used.</param>
        private void ExecuteRefreshCommand(object context) {
            LoadCurrentLog();
        }

        /// <summary>
        /// Execute the open folder command.
        /// Triggers starting an new process with the folder where the log is saved.
        /// </summary>
        /// <param name="obj">Parameter which is not used.</param>
        private void ExecuteOpenLogFolderCommand(object obj) {
            try {
                var dirName = Path.GetDirectoryName(Model.Core.Paths.LogFileName);

                // GetDirectoryName gives null for a null or root path; that case is logged as an
                // error and nothing is started.
                if(string.IsNullOrEmpty(dirName))
                {
					Log.Error(ErrorCodes.Get("E5V1PSV"));
                    return;
                }

                // Starting a folder path opens it through the shell. Start may return null when no
                // new process is created. Disposing releases only the handle, not the started
                // program.
                using (var process = Process.Start(dirName))
                {
                    if(process != null)
                        Log.Info("Starting process {0}".FormatInvariant(process.ProcessName));
                }
            } catch (ArgumentException ex) {
                Log.Exception(ex);
            } catch (IOException ex) {
                Log.Exception(ex);
            } catch (System.ComponentModel.Win32Exception ex) {
                // Nothing to open it with, or the path does not exist yet.
                Log.Exception(ex);
            }
        }

        private void ExecuteOpenLogFileCommand(object obj)
        {
            try {
                var dirName = Model.Core.Paths.LogFileName;

                if(string.IsNullOrEmpty(dirName))
                {
					Log.Error(ErrorCodes.Get("E5V1PSV"));
                    return;
                }

                // Starting the file path opens it in the program the shell associates with it.
                using (var process = Process.Start(dirName))
                {
                    if(process != null)
                        Log.Info("Starting process {0}".FormatInvariant(process.ProcessName));
                }
            } catch (ArgumentException ex) {
                Log.Exception(ex);
            } catch (IOException ex) {
                Log.Exception(ex);
            } catch (System.ComponentModel.Win32Exception ex) {
                // Nothing to open it with, or the path does not exist yet.
                Log.Exception(ex);
            }
        }
    }
}
