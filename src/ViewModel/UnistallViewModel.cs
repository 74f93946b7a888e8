/*
 * Backs the installed-programs view: programs are loaded from InstalledProgramsService on a
 * background task, kept sorted by name in Programs, and shown through a filtered default
 * collection view. Commands act on SelectedProgram, either running uninstall or repair command
 * lines elevated through cmd.exe, or editing only the in-memory list by renaming or removing an
 * entry. Changes to the scan flags and FilterText raise PropertyChanged and refresh the view, so
 * bindings and the filter stay current.
 */
using Microsoft.VisualBasic;
using Microsoft.Win32;
using miraLor.DataModel;
using miraLor.Dashboard.Utility.Services;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace miraLor.ViewModel
{
    public class UnistallViewModel : INotifyPropertyChanged
    {
        private string _filterText = string.Empty;
        private bool _isScanning = true;
        private bool _isScanningComplete;
        private InstalledProgram? _selectedProgram;
        private readonly InstalledProgramsService _service = new InstalledProgramsService();

        public ObservableCollection<InstalledProgram> Programs { get; } = new();
        /// <summary>
        /// This is the default view of Programs, shared with any other binding to the same
        /// collection; its filter also decides what SaveList writes.
        /// </summary>
        public ICollectionView ProgramsView { get; }
        public InstalledProgram? SelectedProgram
        {
            get => _selectedProgram;
            set { _selectedProgram = value; OnPropertyChanged(); }
        }

        public string FilterText
        {
            get => _filterText;
            // Refresh re-runs Filter over every item, so each change to this property re-filters
            // the whole list.
            set { _filterText = value; OnPropertyChanged(); ProgramsView.Refresh(); }
        }

        public bool isScanning
        {
            get => _isScanning;
            set { _isScanning = value; OnPropertyChanged(); ProgramsView.Refresh(); }
        }

        public bool isScanningComplete
        {
            get => _isScanningComplete;
            set { _isScanningComplete = value; OnPropertyChanged(); ProgramsView.Refresh(); }
        }

        public DelegateCommand SaveListCommand { get; }
        public DelegateCommand RefreshCommand { get; }
        public DelegateCommand UninstallCommand { get; }
        public DelegateCommand RepairCommand { get; }
        public DelegateCommand RenameCommand { get; }
        public DelegateCommand DeleteCommand { get; }

        public UnistallViewModel()
        {
            // ProgramsView has to be assigned before LoadAsync starts, because the scan-flag
            // setters call Refresh on it.
            ProgramsView = CollectionViewSource.GetDefaultView(Programs);
            ProgramsView.Filter = Filter;

            SaveListCommand = new DelegateCommand(SaveList);
            RefreshCommand = new DelegateCommand(() => _ = LoadAsync());
            UninstallCommand = new DelegateCommand(UninstallSelected);
            RepairCommand = new DelegateCommand(RepairSelected);
            RenameCommand = new DelegateCommand(RenameSelected);
            DeleteCommand = new DelegateCommand(DeleteSelected);

            // Started without awaiting; LoadAsync catches its own exceptions and reports them in a
            // message box.
            _ = LoadAsync();
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        private bool Filter(object obj)
        {
            // Items that are not programs are hidden, and a blank or whitespace filter shows every
            // program.
            if (obj is not InstalledProgram p) return false;
            if (string.IsNullOrWhiteSpace(FilterText)) return true;
            var f = FilterText.Trim();
            // Case-insensitive substring match on name, publisher or version after trimming; a
            // null field yields null, which fails ">= 0". For example, " ado " matches the
            // publisher "Adobe".
            return (p.Name?.IndexOf(f, StringComparison.OrdinalIgnoreCase) >= 0)
                || (p.Publisher?.IndexOf(f, StringComparison.OrdinalIgnoreCase) >= 0)
                || (p.Version?.IndexOf(f, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private async Task LoadAsync()
        {
            try
            {
                isScanning = true;
                isScanningComplete = false;

                // The service call runs on the thread pool, and after the await the code resumes
                // on the captured context, where Programs is rebuilt.
                var items = await Task.Run(() => _service.GetInstalledPrograms());
                Programs.Clear();
                // Sorted by Name with the default comparer, so entries whose Name is null come
                // first.
                foreach (var p in items.OrderBy(i => i.Name))
                    Programs.Add(p);

                ProgramsView.Refresh();
                isScanning = false;
                isScanningComplete = true;
            }
            catch (Exception ex)
            {
                // After a failure the scan has stopped, and isScanningComplete stays false.
                isScanning = false;
                MessageBox.Show($"Failed to load installed programs.\n\n{ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SaveList()
        {
            try
            {
                var dlg = new SaveFileDialog
                {
                    Filter = "Text files (*.txt)|*.txt",
                    FileName = $"Installed_Programs_{DateTime.Now:yyyyMMdd_HHmm}.txt"
                };
                if (dlg.ShowDialog() == true)
                {
                    // Rows follow ProgramsView, so only programs that pass the current filter are
                    // written, tab-separated under this header, with InstallDate in the current
                    // culture's short date format.
                    using var sw = new StreamWriter(dlg.FileName);
                    sw.WriteLine("Name\tPublisher\tInstallDate\tSize\tVersion");
                    foreach (var p in ProgramsView.Cast<InstalledProgram>())
                        sw.WriteLine($"{p.Name}\t{p.Publisher}\t{p.InstallDate:d}\t{p.DisplaySize}\t{p.Version}");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to save list.\n\n{ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void UninstallSelected()
        {
            if (SelectedProgram is null) return;

            if (MessageBox.Show($"Uninstall \"{SelectedProgram.Name}\"?", "Confirm uninstall",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;

            // Prefer QuietUninstallString, then UninstallString, then msiexec by product code;
            // a blank string is passed over like a missing one.
            var cmd =
                new[] { SelectedProgram.QuietUninstallString, SelectedProgram.UninstallString }
                    .FirstOrDefault(c => !string.IsNullOrWhiteSpace(c)) ??
                (!string.IsNullOrWhiteSpace(SelectedProgram.ProductCode)
                    ? $"msiexec.exe /x {SelectedProgram.ProductCode}" : null);

            // For example, if QuietUninstallString is "  " and both UninstallString and
            // ProductCode are null, cmd ends up null and this message is shown.
            if (string.IsNullOrWhiteSpace(cmd))
            {
                MessageBox.Show("No uninstall command available.", "Uninstall",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // TryRunCommand returns as soon as the process has started, without waiting, so the
            // Refresh below runs against the list as it was.
            TryRunCommand(cmd);
            ProgramsView.Refresh();
        }

        private void RepairSelected()
        {
            if (SelectedProgram is null) return;

            string? cmd = null;
            // Unlike uninstall, the MSI product code is tried first here; /fa makes msiexec
            // reinstall all files, and ModifyPath is the fallback.
            if (!string.IsNullOrWhiteSpace(SelectedProgram.ProductCode))
                cmd = $"msiexec.exe /fa {SelectedProgram.ProductCode}";
            else if (!string.IsNullOrWhiteSpace(SelectedProgram.ModifyPath))
                cmd = SelectedProgram.ModifyPath;

            if (string.IsNullOrWhiteSpace(cmd))
            {
                MessageBox.Show("Repair is not available for this program.", "Repair",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            TryRunCommand(cmd);
            ProgramsView.Refresh();
        }

        private void RenameSelected()
        {
            if (SelectedProgram is null) return;

            try
            {
                var current = SelectedProgram.Name ?? string.Empty;
                // InputBox returns an empty string on Cancel, which the blank check below treats
                // as no change.
                var input = Interaction.InputBox("Enter new display name (UI only):", "Rename", current);
                if (!string.IsNullOrWhiteSpace(input) && input != current)
                {
                    // Only the in-memory object changes; nothing in this method writes the name
                    // back to the system.
                    SelectedProgram.Name = input;
                    OnPropertyChanged(nameof(SelectedProgram)); // refresh bound details
                    ProgramsView.Refresh();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Rename failed.\n\n{ex.Message}", "Rename",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DeleteSelected()
        {
            if (SelectedProgram is null) return;

            if (MessageBox.Show($"Remove \"{SelectedProgram.Name}\" from the list? (Does not uninstall)",
                "Delete from list", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // The entry is removed from the list only; a later reload rebuilds the whole list
                // from the service.
                Programs.Remove(SelectedProgram);
                // Clearing the selection keeps the other commands from acting on the removed
                // entry.
                SelectedProgram = null;
            }
        }

        private void TryRunCommand(string commandLine)
        {
            try
            {
                // cmd.exe /c runs the whole line, so quotes and arguments in the stored command
                // strings are parsed by the shell. The runas verb needs UseShellExecute and asks
                // Windows for elevation; declining the prompt throws, which lands in the catch
                // below.
                var psi = new ProcessStartInfo("cmd.exe", "/c " + commandLine)
                {
                    UseShellExecute = true,
                    Verb = "runas" // elevate
                };
                // Start may return null; disposing only frees the process handle, and the started
                // process keeps running.
                Process.Start(psi)?.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to start command.\n\n{ex.Message}\n\nCommand: {commandLine}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }

}
