/*
 * Builds a menu of cleanable items, grouped by installed browser and by Windows area, then scans
 * whichever the user ticked into rows that hold a file list and a byte total, and on request
 * deletes the listed files. StartRunAnalyze copies the ticked features into SelectedMenus, runs
 * the browser-profile scans on the calling thread and then the Windows scans on a background task.
 * Every scanner ends in AddFilesForDisplay, which adds a matching row to FileInfos and to
 * ShowFileInfos through the dispatcher. FileInfos keeps the category rows of the last analysis,
 * while ShowFileInfos is what the view shows: ShowCategoryInfo swaps it to one row's files and
 * BackFunction restores it. DeleteFiles walks FileInfos, so it only has work after an analysis has
 * filled it.
 */
using miraLor.DataModel;
using miraLor.Dashboard.Utility;
using miraLor.Dashboard.Utility.Services;
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.Win32;

namespace miraLor.ViewModel;

/// <summary>
/// ViewModel for the Scan View.
/// </summary>
public class ScanViewModel : BindableBase, INotifyPropertyChanged
{
    public DelegateCommand ButtonClickCommand { get; }
    public DelegateCommand DeleteClickCommand { get; }
    public DelegateCommand RunAnalyze { get; }
    /// <summary>
    /// Receives the clicked row; ShowCategoryInfo expands that row's FilePath list into one display
    /// row per file.
    /// </summary>
    public DelegateCommand<FileInfoDisplay> ShowFilesCommand { get; }
    public DelegateCommand BackCommand { get; }

    /// <summary>
    /// One ScanModel per browser or Windows group, each holding FeatureModels whose IsSelected
    /// flags the view sets; GetSelectedMenuItems reads those flags when an analysis starts.
    /// </summary>
    public ObservableCollection<ScanModel> Features { get; set; }
    /// <summary>
    /// Extra folders scanned first in the background task; StartRunAnalyze replaces it with an
    /// empty list before each run and before the step total is computed.
    /// </summary>
    private List<ScanPath> paths { get; set; }

    private int _progressValue;
    /// <summary>
    /// Percent of finished steps, 0 to 100, recomputed after each item in the background loop.
    /// </summary>
    public int ProgressValue
    {
        get
        {
            return _progressValue;
        }

        set
        {
            _progressValue = value;
            OnPropertyChanged("ProgressValue");
        }
    }

    /// <summary>
    /// Set to true when an analysis finishes and to false after DeleteFiles, so the view can tell
    /// whether the shown results still describe files on disk.
    /// </summary>
    public bool IsCleaned
    {
        get
        {
            return _isCleaned;
        }

        set
        {
            _isCleaned = value;
            OnPropertyChanged("IsCleaned");
        }
    }

    private bool _isScanning;
    /// <summary>
    /// True from the start of the scan work in StartRunAnalyze until its final line; an empty
    /// selection returns before it is set.
    /// </summary>
    public bool IsScanning
    {
        get 
        { 
            return _isScanning;
        }

        set
        {    
            _isScanning = value;
            OnPropertyChanged("IsScanning");    
        }
    }

    private string _scanPercent;
    public string ScanPercent
    {
        get
        {
            return _scanPercent;
        }

        set
        {
            _scanPercent = value;
            OnPropertyChanged("ScanPercent");
        }
    }

    private bool _isAdvanceDetails;
    /// <summary>
    /// True while ShowFileInfos holds the files of one clicked row instead of the category rows;
    /// ShowCategoryInfo sets it and BackFunction and StartRunAnalyze clear it.
    /// </summary>
    public bool AdvanceDetails
    {
        get
        {
            return _isAdvanceDetails;
        }

        set
        {
            _isAdvanceDetails = value;
            OnPropertyChanged("AdvanceDetails");
        }
    }

    private string _statusMessage;
    public string StatusMessage
    {
        get
        {
            return _statusMessage;
        }

        set
        {
            _statusMessage = value;
            OnPropertyChanged("StatusMessage");
        }
    }

    private string _analysisMessage;
    public string AnalysisMessage
    {
        get
        {
            return _analysisMessage;
        }

        set
        {
            _analysisMessage = value;
            OnPropertyChanged("AnalysisMessage");
        }
    }

    private string _sizeMessage;
    public string SizeMessage
    {
        get
        {
            return _sizeMessage;
        }

        set
        {
            _sizeMessage = value;
            OnPropertyChanged("SizeMessage");
        }
    }

    /// <summary>
    /// Display names of browsers found in the registry. StartRunAnalyze tests an item's Category
    /// against it to tell browser items from Windows items.
    /// </summary>
    private List<string> SelectedBrowserList { get; set; }
    public ObservableCollection<FileInfoDisplay> FileInfos { get; set; }
    public ObservableCollection<FileInfoDisplay> ShowFileInfos { get; set; }
    public ObservableCollection<FeatureModel> SelectedMenus { get; set; }
    /// <summary>
    /// Starts true, so the view begins in the state used after a finished analysis.
    /// </summary>
    private bool _isCleaned = true;

    /// <summary>
    /// Constructor
    /// </summary>
    public ScanViewModel()
    {
        DeleteClickCommand = new DelegateCommand(DeleteFiles);
        ShowFilesCommand = new DelegateCommand<FileInfoDisplay>(ShowCategoryInfo);
        BackCommand = new DelegateCommand(BackFunction);
        RunAnalyze = new DelegateCommand(StartRunAnalyze);
        FileInfos = new ObservableCollection<FileInfoDisplay>();
        ShowFileInfos = new ObservableCollection<FileInfoDisplay>();
        paths = new List<ScanPath>();

        Features = new ObservableCollection<ScanModel>();
        SelectedMenus = new ObservableCollection<FeatureModel>();

        SelectedBrowserList = new List<string>();
       
        // Must run after SelectedBrowserList is created, because it adds each browser name found
        // to that list.
        CreateMenuScanViewModel();
    }

    private async void StartRunAnalyze()
    {
        // GetSelectedMenuItems only appends, so without this clear a second analysis would scan
        // every item twice.
        SelectedMenus.Clear();
        GetSelectedMenuItems();

        // Returning here leaves the previous results, progress and messages untouched.
        if (SelectedMenus.Count == 0)
        {
            MessageBox.Show(
                "Please select at least one feature to scan.",
                "No Features Selected",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            return;
        }

        AdvanceDetails = false;
        paths = new List<ScanPath>();

        Stopwatch sw = Stopwatch.StartNew();

        FileInfos.Clear();
        ShowFileInfos.Clear();

        IsScanning = true;
        ProgressValue = 0;
        ScanPercent = ProgressValue + "%";

        // paths was just replaced by an empty list, so total is the number of selected items. With
        // 4 selected, each finished item adds 25: (1 / 4.0) * 100 = 25, then 50, 75 and 100.
        int total = SelectedMenus.Count + paths.Count;
        int current = 0;

        StatusMessage = "Starting scan...";
        bool skipScan = false;

        // Holds each browser whose running-process check has run, so the dialog appears at most
        // once per browser per analysis. skipScan keeps its value across items, and because a
        // browser's items come out of GetSelectedMenuItems next to each other, one decision covers
        // all of that browser's items.
        List<string> checkedBrowsers = new List<string>();
        foreach (var item in SelectedMenus)
        {
            // Only the first item of each browser triggers GetOpenBrowser; the browser's later
            // items reuse the skipScan it returned.
            if(!checkedBrowsers.Contains(item.Category) && SelectedBrowserList.Contains(item.Category))
            {
                checkedBrowsers.Add(item.Category);
                skipScan = GetOpenBrowser(item.Category);
              
            }

            // A skipped browser item still gets a row, marked "Skipped" with an empty file list,
            // in both lists. Windows items never enter this branch because their Category is not a
            // browser name.
            if (skipScan && SelectedBrowserList.Contains(item.Category))
            {
                FileInfos.Add(new FileInfoDisplay()
                {
                    Category = item.Category + " - " + item.Name,
                    TotalSizeMB = "Skipped",
                    Count = 0,
                    FilePath = new(),
                    browserInfo = new BrowserInfo()
                    {
                        Icon = item.Bitmap,
                        Name = item.Category + " - " + item.Name
                    }
                });

                ShowFileInfos.Add(new FileInfoDisplay()
                {
                    Category = item.Category + " - " + item.Name,
                    TotalSizeMB = "Skipped",
                    Count = 0,
                    FilePath = new(),
                    browserInfo = new BrowserInfo()
                    {
                        Icon = item.Bitmap,
                        Name = item.Category + " - " + item.Name
                    }
                });

            }

            // Browser scans run here on the calling thread, before the background task starts;
            // each item matches at most one name below and picks its scanner by that name.
            if (!skipScan && checkedBrowsers.Contains(item.Category))
            { 


                if (item.Name == "Internet History")
                {
                    BrowserHistory(item.PathValue, item.Category, item.Bitmap);
                }

                if (item.Name == "Internet Cache")
                {
                    BrowserCache(item.PathValue, item.Category, item.Bitmap);
                }

                if (item.Name == "Cookies")
                {
                    var browserCookies = CookieReader.GetAllBrowserCookies(item.Category, item.PathValue);
                    // The row total is the sum of the sizes in the list CookieReader returns for
                    // this browser and its User Data path.
                    AddFilesForDisplay(item.Category + " - Cookies", browserCookies.Sum(f => f.TotalSize), browserCookies, "", item.Bitmap);
                }

                if (item.Name == "Download History")
                {
                    DownloadHistory(item.PathValue, item.Category, item.Bitmap);
                }

                if (item.Name == "Session")
                {
                    BrowserSession(item.PathValue, item.Category, item.Bitmap);
                }
            }

        }

        // The Windows-side scans run on a thread-pool thread. Their rows reach the collections
        // through Dispatcher.Invoke in AddCategory and AddFilesForDisplay, while the progress and
        // status setters raise PropertyChanged from this thread.
        await Task.Run(() =>
        {

            foreach (var path in paths)
            {
                AddCategory(path.CategoryName, path.PathValue, path.Bitmap);
                ProgressValue = (int)((++current / (double)total) * 100);
                ScanPercent = ProgressValue + "%";
            }


            // Every selected item passes through this loop, browser items included; those match
            // none of the names below but still advance the progress count, so the bar ends at
            // 100.
            foreach (var item in SelectedMenus)
    
            {
                StatusMessage = "Scanning " + item.FeatureName + "...";

                if (item.Name == "Temporary Files")
                {
                    // Scans the current user's temp folder, and its subfolders, through
                    // AddCategory.
                    AddCategory(item.Category + " - " + item.Name, Path.GetTempPath(), item.Bitmap);
                }

                if (item.Name == "Empty Recycle Bin")
                {
                    ScanRecycleBin(item.Bitmap);
                }

                if (item.Name == "Recent Documents")
                {
                    AddCategory(item.Category + " - " + item.Name, Environment.GetFolderPath(Environment.SpecialFolder.Recent), item.Bitmap);
                }

                if (item.Name == "Thumbnail Cache")
                {
                    ScanThumbnailCache(item.Bitmap);
                }

             

                // Only these six names reach GetDownloadData, and they are exactly the keys of its
                // category table, so the lookup there always finds its key.
                if(item.Name == "Apps/Programs" || item.Name == "Compressed Files" || item.Name == "Pictures/Images" || item.Name == "Audio/Video" || item.Name == "Documents" || item.Name == "Others")
                {                
                    GetDownloadData(item.Name, item.Bitmap);
                }

                if (item.Name == "Run (Start Menu)")
                {
                    ScanRunHistory(item.Bitmap);
                }

                if (item.Name == "Taskbar Jump Lists")
                {
                    ScanJumpLists(item.Bitmap);
                }

                ProgressValue = (int)((++current / (double)total) * 100);
                ScanPercent = ProgressValue + "%";
                // Adds 100 ms per item; ten selected items take at least one second, and that time
                // is part of the elapsed seconds reported below.
                Thread.Sleep(100);

            }

        });

        // Summed after the background task has finished, so the rows added by both the browser and
        // the Windows scans are counted.
        var totalSize = ShowFileInfos.Sum(f => f.TotalSize);

        sw.Stop();

        double totalSeconds = sw.Elapsed.TotalSeconds;

        string formattedSize = string.Empty;
        // Picks the largest unit the total reaches: 1,572,864 bytes is at least 1024 * 1024 but
        // below 1024 * 1024 * 1024, so it shows 1572864 / 1048576 = "1.5 MB".
        if (totalSize < 1024)
        {
            formattedSize = $"{totalSize} B";
        }
        else if (totalSize < 1024 * 1024)
        {
            formattedSize = $"{totalSize / 1024.0:0.##} KB";
        }
        else if (totalSize < 1024 * 1024 * 1024)
        {
            formattedSize = $"{totalSize / (1024.0 * 1024):0.##} MB";
        }
        else if (totalSize < 1024L * 1024 * 1024 * 1024)
        {
            formattedSize = $"{totalSize / (1024.0 * 1024 * 1024):0.##} GB";
        }
        else
        {
            formattedSize = $"{totalSize / (1024.0 * 1024 * 1024 * 1024):0.##} TB";
        }

 
        // The seconds value is the raw double from the stopwatch, printed without rounding.
        StatusMessage = "Analysis Complete - " + totalSeconds + " seconds";
        SizeMessage = formattedSize + " to be removed. (Approximate Size)";

        IsCleaned = true;
        IsScanning = false;
    }

    /// <summary>
    /// Wraps a name and a feature list in a ScanModel with no icon.
    /// </summary>
    public ScanModel ScanResult(string name, List<FeatureModel> files)
    {
        var scan = new ScanModel()
        {
            ItemName = name,
            featureModel = files
        };

        return scan;
    }

    /// <summary>
    /// Returns from the per-file view by copying the category rows from FileInfos back into
    /// ShowFileInfos, in their scan order.
    /// </summary>
    private void BackFunction()
    {
        ShowFileInfos.Clear();

        AdvanceDetails = false;
        foreach (var a in FileInfos)
        {
            ShowFileInfos.Add(a);
        }
    }

    public void CreateMenuScanViewModel()
    {
        // Replaces the collection set in the constructor. The property raises no change
        // notification, so this only reaches the view when it runs before binding, as it does from
        // the constructor.
        Features = new();

        // Each subkey under this machine-wide key describes one installed browser: its default
        // value is the display name, and shell\open\command holds the command that launches it.
        string registryPath = @"SOFTWARE\Clients\StartMenuInternet";

        using (RegistryKey? key = Registry.LocalMachine.OpenSubKey(registryPath))
        {
            if (key != null)
            {
                string[] subKeys = key.GetSubKeyNames();

                foreach (string subKey in subKeys)
                {
                    using RegistryKey? browserKey = key.OpenSubKey(subKey);
                    string? BrowserName = browserKey?.GetValue(null)?.ToString();
                    string? openCommand = browserKey?.OpenSubKey("shell\\open\\command")?.GetValue(null)?.ToString();
                    string? executablePath = ExtractExecutablePath(openCommand);
                    BitmapImage? icon = GetTransparentIcon(executablePath);

                    // Both the name and the launch command are required; the name becomes the
                    // Category of every selected item from this browser and the key tested in
                    // SelectedBrowserList.
                    if (!string.IsNullOrEmpty(BrowserName) && !string.IsNullOrEmpty(openCommand))
                    {
                        SelectedBrowserList.Add(BrowserName);
                        // The display name is turned into a folder path word by word: "Vendor
                        // Browser" becomes "Vendor\Browser", giving
                        // LocalApplicationData\Vendor\Browser\User Data as the root for all
                        // browser scanners.
                        string[] words = BrowserName.Split(' ');
                        string browserFolder = string.Join('\\', words);

                        string userDataFolder = browserFolder + "\\User Data";
                        string userDataPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), userDataFolder);

                        // The first five features share the User Data path; "Saved Form
                        // Information" carries no PathValue.
                        this.Features.Add(new ScanModel()
                        {
                            ItemName = BrowserName,
                            Bitmap = icon,
                            featureModel = new List<FeatureModel>()
                            {
                                new FeatureModel(){ Name ="Internet Cache",PathValue = userDataPath },
                                new FeatureModel(){ Name ="Internet History",PathValue = userDataPath } ,
                                new FeatureModel(){ Name ="Cookies" ,PathValue = userDataPath ,} ,
                                new FeatureModel(){ Name ="Download History",PathValue = userDataPath } ,
                                new FeatureModel(){Name ="Session", PathValue = userDataPath } ,
                                new FeatureModel(){ Name = "Saved Form Information" },
                            }
                        });
                    }
                }
            }
        }

        // The fixed groups take their icons from resources packed into the assembly, through pack
        // URIs.
        this.Features.Add(new ScanModel()
        {
            ItemName = "Windows Explorer",
            Bitmap = new BitmapImage
                (new Uri($"pack://application:,,,/miraLor;component/Assets/explorer.png")),
            featureModel = new List<FeatureModel>()
            {
                 new FeatureModel(){ Name = "Recent Documents"},
                 new FeatureModel(){ Name = "Run (Start Menu)"},
                 new FeatureModel(){ Name = "Other Explorer MRUs"},
                 new FeatureModel(){ Name = "Thumbnail Cache"},
                 new FeatureModel(){ Name = "Taskbar Jump Lists"}
            }
        });

        this.Features.Add(new ScanModel()
        {
            ItemName = "System",
            Bitmap = new BitmapImage
                (new Uri($"pack://application:,,,/miraLor;component/Assets/windowsicon.png")),
            featureModel = new List<FeatureModel>()
            {
                 new FeatureModel(){ Name = "Empty Recycle Bin"},
                 new FeatureModel(){ Name = "Temporary Files"},
                 new FeatureModel(){ Name = "Clipboard"},
                 new FeatureModel(){ Name = "Memory Dumps"},
                 new FeatureModel(){ Name = "Chkdsk File Fragments"},
                 new FeatureModel(){ Name = "Windows Temp Files"}
            }
        });


        this.Features.Add(new ScanModel()
        {
            ItemName = "Windows Downloads",
            Bitmap = new BitmapImage
                (new Uri($"pack://application:,,,/miraLor;component/Assets/downloads.png")),
            featureModel = new List<FeatureModel>()
            {
                 new FeatureModel(){ Name = "Apps/Programs"},
                 new FeatureModel(){ Name = "Compressed Files"},
                 new FeatureModel(){ Name = "Pictures/Images"},
                 new FeatureModel(){ Name = "Audio/Video"},
                 new FeatureModel(){ Name = "Documents"},
                 new FeatureModel(){ Name = "Others"}
            }
        });
    }

    /// <summary>
    /// Builds the per-file view for one row. A null row, or a row with no FilePath list, leaves the
    /// view as it is.
    /// </summary>
    private void ShowCategoryInfo(FileInfoDisplay? category)
    {
        if (category != null && category.FilePath != null)
        {
            AdvanceDetails = true;
            ShowFileInfos.Clear();
            foreach (var item in category.FilePath)
            {
                long size = item.TotalSize;
                // Each file becomes a row with Count 1 and a size rounded to whole KB. Math.Round
                // rounds halves to even by default, so 2560 bytes (2.5 KB) shows as "2KB" and 3584
                // bytes (3.5 KB) as "4KB".
                ShowFileInfos.Add(new FileInfoDisplay
                {
                    Category = item.Path,
                    TotalSizeMB = (Math.Round(size / 1024.0)).ToString() + "KB",                  
                    Count = 1,
                    browserInfo = new BrowserInfo()
                    {
                        Icon = category.browserInfo.Icon,
                        Name = item.Path
                    }
                });
            }
        }
    }

    /// <summary>
    /// Walks the user's Downloads folder and its subfolders, keeping the files whose extension
    /// falls in the requested category. The folder is walked once per selected download category,
    /// so ticking all six walks it six times.
    /// </summary>
    private void GetDownloadData(string filetype, BitmapSource bitmap)
    {
        string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        // A missing Downloads folder adds no row, as in the other scanners.
        if (!Directory.Exists(dataFolder))
        {
            return;
        }
        var categoryRules = new Dictionary<string, string[]>
            {
                { "Apps/Programs", new[] { ".exe", ".msi" } },
                { "Compressed Files", new[] { ".zip", ".rar", ".7z" } },
                { "Pictures/Images", new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tiff" } },
                { "Audio/Video", new[] { ".mp3", ".wav", ".mp4", ".avi", ".mkv", ".mov" } },
                { "Documents", new[] { ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".txt" } },
                { "Others", Array.Empty<string>() } // Default fallback
            };

        List<string> allFiles = GetAllFilesSafe(dataFolder);
        List<FileInfoData> matchedFileInfo = new();

        foreach (var file in allFiles)
        {
            // Lower-casing the extension lets "report.PDF" match ".pdf".
            var ext = Path.GetExtension(file).ToLower();

            // For "Others" the list is empty, so only the next branch can add a file: one whose
            // extension is in no list, including a file with no extension at all, whose extension
            // is an empty string.
            if (categoryRules[filetype].Contains(ext))
            {
                matchedFileInfo.Add(getFileInfoData(file));
            }
            else if (filetype == "Others" && !categoryRules.Any(c => c.Value.Contains(ext)))
            {
                matchedFileInfo.Add(getFileInfoData(file));
            }
        }

        long Size = matchedFileInfo.Sum(f => f.TotalSize);
        AddFilesForDisplay(filetype, Size, matchedFileInfo, "", bitmap);
    }

    /// <summary>
    /// Returns true only when the browser is running and the user picks skip in the dialog. If it
    /// is running and the user does not skip, its processes are killed and the scan goes ahead. A
    /// browser that is not running, or not found in the registry, also gives false.
    /// </summary>
    private bool GetOpenBrowser(string browserName)
    {
        string registryPath = @"SOFTWARE\Clients\StartMenuInternet";

        using (RegistryKey? key = Registry.LocalMachine.OpenSubKey(registryPath))
        {
            if (key != null)
            {
                string[] subKeys = key.GetSubKeyNames();

                foreach (string subKey in subKeys)
                {
    
                    using RegistryKey? browserKey = key.OpenSubKey(subKey);
                    string? name = browserKey?.GetValue(null)?.ToString();
                    if (name == browserName)
                    {
                        string? openCommand = browserKey?.OpenSubKey("shell\\open\\command")?.GetValue(null)?.ToString();
                        string? executablePath = ExtractExecutablePath(openCommand);

                        string exeName = System.IO.Path.GetFileNameWithoutExtension(executablePath);

                        if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(openCommand))
                        {
                            // Get all running processes
                            List<Process> processes = Process.GetProcesses()
                                 .Where(p => exeName.ToLower().Contains(p.ProcessName.ToLower()))
                                 .ToList();

                            if (processes.Any())
                            {
                                // The dialog is modal, so the analysis waits here for the choice;
                                // its SkipScan property carries the result.
                                var dialog = new Messagebox(name);
                                dialog.ShowDialog();

                                if (dialog.SkipScan)
                                {
                                    return true;
                                }
                                else
                                {
                                    // Without skip, every matched process is ended before this
                                    // browser's files are scanned.
                                    foreach (var process in processes)
                                    {
                                        process.Kill();
                                    }

                                    return false;
                                }
                                      
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Flattens the ticked features into new FeatureModels that carry their group's name as both
    /// Category and FeatureName, along with the group's icon. The order follows Features and then
    /// each group's list, which keeps each browser's items together.
    /// </summary>
    private void GetSelectedMenuItems()
    {
        foreach (var item in Features)
        {
            foreach (var feature in item.featureModel)
            {         
                if (feature.IsSelected == true)
                {
                    SelectedMenus.Add(new FeatureModel()
                    {
                        Bitmap = item.Bitmap,
                        Name = feature.Name,
                        Category = item.ItemName,
                        FeatureName = item.ItemName,
                        PathValue = feature.PathValue
                    });
                }
            }
        }
    }

    /// <summary>
    /// Deletes the files listed in every category row from the last analysis, then clears both
    /// lists and reports the size that had been scanned.
    /// </summary>
    private void DeleteFiles()
    {
        Stopwatch sw = Stopwatch.StartNew();
        foreach (var category in FileInfos)
        {
            // This label must match the one ScanRecycleBin gives its row. The bin is emptied as a
            // whole by the shell, and its rows hold display names rather than full paths, so they
            // are not deleted as files.
            if(category.Category == "Windows Explorer - Empty Recycle Bin")
            {
                RecycleBinHelper.EmptyRecycleBinSilent();
                // The row is removed from ShowFileInfos, not from FileInfos, because FileInfos is
                // being enumerated and changing it here would stop the loop with an exception.
                ShowFileInfos.Remove(category);
                continue;
            }

            // Rows marked "Skipped" or "(Access Denied)" have empty file lists, so nothing is
            // deleted for them.
            foreach (var file in category.FilePath)
            {
                // A missing file is passed over, and a file that fails to delete is ignored so the
                // remaining files are still tried.
                try
                {
                    if (File.Exists(file.Path))
                    {
                        File.Delete(file.Path);
                    }
                }
                catch (Exception ex) 
                {
                }
            }
        }
        // Computed from FileInfos, the category rows, even while the per-file view is shown, and
        // before the lists are cleared below, so it reports the scanned size rather than what was
        // actually deleted. It must stay above the Clear calls.
        var totalSize = FileInfos.Sum(f => f.TotalSize);

        string formattedSize = string.Empty;
        // Same unit thresholds as the analysis summary, so both messages format a given byte count
        // the same way.
        if (totalSize < 1024)
        {
            formattedSize = $"{totalSize} B";
        }
        else if (totalSize < 1024 * 1024)
        {
            formattedSize = $"{totalSize / 1024.0:0.##} KB";
        }
        else if (totalSize < 1024 * 1024 * 1024)
        {
            formattedSize = $"{totalSize / (1024.0 * 1024):0.##} MB";
        }
        else if (totalSize < 1024L * 1024 * 1024 * 1024)
        {
            formattedSize = $"{totalSize / (1024.0 * 1024 * 1024):0.##} GB";
        }
        else
        {
            formattedSize = $"{totalSize / (1024.0 * 1024 * 1024 * 1024):0.##} TB";
        }

        FileInfos.Clear();
        ShowFileInfos.Clear();

      
        sw.Stop();

        double totalSeconds = sw.Elapsed.TotalSeconds;

        StatusMessage = "Cleaning Complete - " + totalSeconds + " seconds";
        SizeMessage = formattedSize + " removed. (Approximate Size)";

        // Marks the shown results as already cleaned.
        IsCleaned = false;
    }

    /// <summary>
    /// Adds one row for a folder and everything under it. It runs on the background task, so it
    /// posts its rows through the dispatcher.
    /// </summary>
    private void AddCategory(string name, string path, BitmapSource icon)
    {
        try
        {
            // A missing folder adds no row, and an unreadable subfolder only loses its own files.
            // Any other failure while listing adds a zero "(Access Denied)" row to both lists.
            if (!Directory.Exists(path))
                return;

            List<string> files = GetAllFilesSafe(path);
            List<FileInfoData> AllFiles = new();

            foreach (var item in files)
            {
                // Updates the status once per file, so the message shows the path currently being
                // measured.
                StatusMessage = "Scanning " + item + "...";
                AllFiles.Add(getFileInfoData(item));
            }

            long totalSize = AllFiles.Sum(f => f.TotalSize);

            // AddFilesForDisplay dispatches again itself; when called on the UI thread,
            // Dispatcher.Invoke runs the delegate directly, so the nested call does not block.
            Application.Current.Dispatcher.Invoke(() =>
            {
                AddFilesForDisplay(name, totalSize, AllFiles, path, icon);
            });
        }
        catch (Exception ex)
        {

            Application.Current.Dispatcher.Invoke(() =>
            {
                FileInfos.Add(new FileInfoDisplay
                {
                    Category = name + " (Access Denied)",
                    TotalSizeMB = "0",
                    Count = 0,
                    FilePath = new()
                });

                ShowFileInfos.Add(new FileInfoDisplay
                {
                    Category = name + " (Access Denied)",
                    TotalSizeMB = "0",
                    Count = 0,
                    FilePath = new()
                });

            });
        }
    }

    /// <summary>
    /// Adds the same data as two separate row objects, one to FileInfos and one to ShowFileInfos.
    /// Both share the one files list, so a later expand or delete sees the same files. The KB label
    /// is rounded: 1,048,576 bytes shows as "1024KB".
    /// </summary>
    private void AddFilesForDisplay(string name, long totalSize,List<FileInfoData> files ,string path, BitmapSource icon)
    {
     
        Application.Current.Dispatcher.Invoke(() =>
        {
            FileInfos.Add(new FileInfoDisplay
            {
                Category = name,
                TotalSizeMB = (Math.Round(totalSize / 1024.0)).ToString() + "KB",
                TotalSize = totalSize,
                Count = files.Count,
                FilePath = files,
                Path = path,
                browserInfo = new BrowserInfo()
                {
                    Icon = icon,
                    Name = name
                }
            });

            ShowFileInfos.Add(new FileInfoDisplay
            {
                Category = name,
                TotalSizeMB = (Math.Round(totalSize / 1024.0)).ToString() + "KB",
                TotalSize = totalSize,
                Count = files.Count,
                FilePath = files,
                Path = path,
                browserInfo = new BrowserInfo()
                {
                    Icon = icon,
                    Name = name
                }
            });

        });

    }

    private FileInfoData getFileInfoData(string path)
    {
        // A file removed since it was listed counts as size 0 instead of failing the scan.
        var info = new FileInfo(path);
        return new FileInfoData() { Path =  path, TotalSize = info.Exists ? info.Length : 0 };
    }

    /// <summary>
    /// Searches every folder under the User Data root whose name contains "cache" and keeps only
    /// those whose own name ends in "cache", so a folder named "Code Cache" counts. All files under
    /// each kept folder, at any depth, are listed.
    /// </summary>
    private void BrowserCache(string path,string category, BitmapSource icon)
    {
        List<FileInfoData> allFiles = new();

        if (!Directory.Exists(path))
        {
            return;
        }
        string[] findCacheFolder = Directory.GetDirectories(path, "*cache*", SearchOption.AllDirectories);
        foreach (var folder in findCacheFolder)
        {
            if (System.IO.Path.GetFileName(folder).ToLower().EndsWith("cache") && System.IO.Directory.Exists(folder))
            {
                string[] files = Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories);
                foreach (var file in files)
                {
                    allFiles.Add(getFileInfoData(file));
                }
            }           
        }

        long size = allFiles.Sum(f => f.TotalSize);
        AddFilesForDisplay(category + " - Internet Cache", size, allFiles, "", icon);

    }
    private void BrowserSession(string path, string category, BitmapSource icon)
    {
        List<FileInfoData> allFiles = new();

        if (!Directory.Exists(path))
        {
            return;
        }

        // Only profile folders are read: "Default" and any folder whose name starts with
        // "Profile", such as "Profile 1".
        var directories = Directory.GetDirectories(path);

        foreach (var dir in directories)
        {
            var folderName = Path.GetFileName(dir);
            if (folderName.Equals("Default") || folderName.StartsWith("Profile"))
            {
                var sessionsDir = Path.Combine(dir, "Sessions");
                var sessionStorageDir = Path.Combine(dir, "Session Storage");

                // Both are folders, and their files are listed. Sessions is counted only when
                // Session Storage is also present.
                if (Directory.Exists(sessionStorageDir))
                {
                    allFiles.AddRange(Directory.GetFiles(sessionStorageDir, "*", SearchOption.AllDirectories).Select(getFileInfoData));

                    if (Directory.Exists(sessionsDir))
                    {
                        allFiles.AddRange(Directory.GetFiles(sessionsDir, "*", SearchOption.AllDirectories).Select(getFileInfoData));
                    }
                }
            }
        }
        long size = allFiles.Sum(f => f.TotalSize);
        AddFilesForDisplay(category +" - Session", size, allFiles, "", icon);
    }

    /// <summary>
    /// For each profile folder, only two files are counted: "Top Sites" and "Network action
    /// Predictor". A missing file is left out, and a missing root adds no row.
    /// </summary>
    private void BrowserHistory(string path, string category, BitmapSource icon)
    {
        List<FileInfoData> allFiles = new();

        if (!Directory.Exists(path))
        {
            return;
        }

        var directories = Directory.GetDirectories(path);

        foreach (var dir in directories)
        {
            var folderName = Path.GetFileName(dir);
            if (folderName.Equals("Default") || folderName.StartsWith("Profile"))
            {
                var predictorFile = Path.Combine(dir, "Network action Predictor");
                var topSitesFile = Path.Combine(dir, "Top Sites");
                if (File.Exists(topSitesFile))
                {
                    allFiles.Add(getFileInfoData(topSitesFile));
                }

                if (File.Exists(predictorFile))
                {
                    allFiles.Add(getFileInfoData(predictorFile));
                }

            }
        }
        long size = allFiles.Sum(f => f.TotalSize);
        AddFilesForDisplay(category +" -Internet History", size, allFiles, "", icon);
    }

    /// <summary>
    /// Counts the one "DownloadMetadata" file in each profile folder; profiles without it add
    /// nothing, and the row is still added with whatever was found.
    /// </summary>
    private void DownloadHistory(string path, string category, BitmapSource icon)
    {
        List<FileInfoData> allFiles = new();

        if (!Directory.Exists(path))
        {
            return;
        }

        var directories = Directory.GetDirectories(path);
        foreach (var dir in directories)
        {
            var folderName = Path.GetFileName(dir);
            if (folderName.Equals("Default") || folderName.StartsWith("Profile"))
            {
                var downloadMetadataFile = Path.Combine(dir, "DownloadMetadata");
                if (File.Exists(downloadMetadataFile))
                {
                    allFiles.Add(getFileInfoData(downloadMetadataFile));
                }
            }
        }
        long size = allFiles.Sum(f => f.TotalSize);

        AddFilesForDisplay(category + " - Download History", size, allFiles, "", icon);
    }

    private string? ExtractExecutablePath(string? command)
    {
        // Example input: "C:\Program Files\Google\Chrome\Application\chrome.exe" -- "%1"
        // A browser key without an open command gives null, and no icon.
        if (string.IsNullOrEmpty(command))
        {
            return null;
        }
        // A quoted command yields the text between the first and second quote, so "\"C:\A\b.exe\"
        // -x" gives C:\A\b.exe.
        if (command.StartsWith("\""))
        {
            int endQuote = command.IndexOf("\"", 1);
            return command.Substring(1, endQuote - 1);
        }
        else
        {
            // The match ignores case: "C:\A\b.EXE -x" gives "C:\A\b.EXE". Because the index must
            // be above 0, a command that starts with ".exe" is returned whole.
            int exeIndex = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            // Without quotes, the path ends at ".exe" and the arguments after it are dropped; a
            // command with no ".exe" is returned whole.
            return exeIndex > 0 ? command.Substring(0, exeIndex + 4) : command;
        }
    }

    /// <summary>
    /// Turns an executable's associated icon into a frozen WPF image: icon handle, then
    /// BitmapSource, then PNG bytes in memory, then a BitmapImage decoded from those bytes.
    /// </summary>
    public BitmapImage? GetTransparentIcon(string? exePath)
    {
        // A path that names no file, or none at all, gives no icon.
        if (!File.Exists(exePath)) return null;
        using Icon? icon = Icon.ExtractAssociatedIcon(exePath);
        if (icon == null) return null;

        // Convert icon to BitmapSource
        BitmapSource bitmapSource = Imaging.CreateBitmapSourceFromHIcon(
            icon.Handle,
            Int32Rect.Empty,
            BitmapSizeOptions.FromEmptyOptions());

        // Save it as PNG (preserves transparency)
        PngBitmapEncoder encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

        using (MemoryStream stream = new MemoryStream())
        {
            encoder.Save(stream);
            stream.Seek(0, SeekOrigin.Begin);

            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = stream;
            // OnLoad makes EndInit read all pixels at once, so the image still works after the
            // using block disposes the stream.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();
            // Freezing makes the image read-only, so it can be used from threads other than the
            // one that made it.
            bitmapImage.Freeze();
            return bitmapImage;
        }
    }

    /// <summary>
    /// Lists all files under a folder, recursing one subfolder at a time. Listing files and listing
    /// subfolders are guarded separately, so a folder whose files cannot be read can still have its
    /// subfolders walked, and the reverse. Other exceptions propagate to the caller.
    /// </summary>
    public static List<string> GetAllFilesSafe(string rootPath)
    {
        var allFiles = new List<string>();

        try
        {
            // Add files in current directory
            allFiles.AddRange(Directory.GetFiles(rootPath));
        }
        catch (UnauthorizedAccessException) { }
        catch (System.Security.SecurityException) { }
        catch (PathTooLongException) { }

        try
        {
            // Recurse into subdirectories
            foreach (var dir in Directory.GetDirectories(rootPath))
            {
                allFiles.AddRange(GetAllFilesSafe(dir));
            }
        }
        catch (UnauthorizedAccessException) { }
        catch (System.Security.SecurityException) { }
        catch (PathTooLongException) { }

        return allFiles;
    }

    /// <summary>
    /// The setters above raise this event with the property name as a string literal, so renaming a
    /// property means changing its literal too.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged(string name)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }


    #region RecycleBinExtention
    /// <summary>
    /// Asks the shell for the size and item count of the recycle bin; a null root path covers the
    /// bins on all drives.
    /// </summary>
    [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHQueryRecycleBin(string pszRootPath, ref SHQUERYRBINFO pSHQueryRBInfo);

    public static long GetRecycleBinSize()
    {
        SHQUERYRBINFO info = new SHQUERYRBINFO();
        info.cbSize = Marshal.SizeOf(typeof(SHQUERYRBINFO));

        int result = SHQueryRecycleBin(null, ref info);
        // A non-zero result is the failure code; ScanRecycleBin catches the exception, so the bin
        // then gets no row.
        if (result != 0)
            throw new Win32Exception(result);

        return info.i64Size;
    }

    /// <summary>
    /// Must match the native layout field for field; cbSize is set from Marshal.SizeOf before each
    /// call so the shell can check it.
    /// </summary>
    public struct SHQUERYRBINFO
    {
        public int cbSize;
        public long i64Size;
        public long i64NumItems;
    }

    [STAThread]
    private void ScanRecycleBin(BitmapSource bitmap)
    {
        try
        {
            ShellContainer recycleBin = (ShellContainer)KnownFolders.RecycleBin;

            List<FileInfoData> AllFiles = new();
         
            foreach (ShellObject item in recycleBin)
            {
                string path = item.Name;
                // A deleted folder may have no size, and counts as 0.
                long size = (long)(item.Properties.System.Size.Value ?? 0);

                AllFiles.Add(new FileInfoData() { TotalSize = size, Path = path });
            }

            long binSize = GetRecycleBinSize();

            AddFilesForDisplay("Windows Explorer - Empty Recycle Bin", binSize, AllFiles,"", bitmap);
        }
        catch (Exception ex)
        {
      
        }
    }

    /// <summary>
    /// Empties the recycle bin of every drive, since the root path is null, with no owner window.
    /// </summary>
    public class RecycleBinHelper
    {
        [DllImport("Shell32.dll", SetLastError = true)]
        private static extern int SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, uint dwFlags);

        private const uint SHERB_NOCONFIRMATION = 0x00000001;
        private const uint SHERB_NOPROGRESSUI = 0x00000002;
        private const uint SHERB_NOSOUND = 0x00000004;

        public static void EmptyRecycleBinSilent()
        {
            // The three flags combine to 7: no confirmation prompt, no progress window and no
            // sound.
            uint flags = SHERB_NOCONFIRMATION | SHERB_NOPROGRESSUI | SHERB_NOSOUND;
            SHEmptyRecycleBin(IntPtr.Zero, null, flags);
        }
    }

    /// <summary>
    /// Reads the Run dialog history for the current user. A missing key adds no row, and any
    /// failure is swallowed, adding no row.
    /// </summary>
    private void ScanRunHistory(BitmapSource bitmap)
    {
        try
        {
            using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\RunMRU"))
            {
                if (key != null)
                {
                    List<FileInfoData> allFiles = new();

                    // Each value is a command typed into Run, not a file, so it is listed with size
                    // 0. The row is labelled "Other Explorer MRUs".
                    foreach (string valueName in key.GetValueNames())
                    {
                        string? command = key.GetValue(valueName)?.ToString();
                        if (!string.IsNullOrWhiteSpace(command))
                        {
                            allFiles.Add(new FileInfoData() { Path = command, TotalSize = 0 });
                        }
                    }
      

                    // Every entry has size 0, so this row always reports 0 bytes however many
                    // commands it lists.
                    long size = allFiles.Sum(f => f.TotalSize);
                    AddFilesForDisplay("Windows Explorer - Other Explorer MRUs",  size, allFiles, "", bitmap);
                }
            }
        }
        catch(Exception ex) { }
    }

    /// <summary>
    /// Counts only the thumbcache_*.db files directly in the Explorer folder of
    /// LocalApplicationData, without subfolders; a missing folder adds no row.
    /// </summary>
    private void ScanThumbnailCache(BitmapSource bitmap)
    {
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft\\Windows\\Explorer");

        if (Directory.Exists(folder))
        {
            List<FileInfoData> allFiles = new();

            foreach (var file in Directory.GetFiles(folder, "thumbcache_*.db"))
            {
                allFiles.Add(getFileInfoData(file));
            }

            long size = allFiles.Sum(f => f.TotalSize);
            AddFilesForDisplay("Windows Explorer - Thumbnail Cache", size, allFiles, "", bitmap);
        }
    }

    /// <summary>
    /// Each of the two jump-list folders gets its own row, listing only the files at its top level;
    /// a missing folder drops only its own row.
    /// </summary>
    private void ScanJumpLists(BitmapSource bitmap)
    {
        var autoDest = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                    "Microsoft\\Windows\\Recent\\AutomaticDestinations");

        var customDest = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                      "Microsoft\\Windows\\Recent\\CustomDestinations");

        if (Directory.Exists(autoDest))
        {
            List<FileInfoData> allFiles = new();
            foreach (var file in Directory.GetFiles(autoDest))
            {
                  allFiles.Add(getFileInfoData(file));
            }

            long size = allFiles.Sum(f => f.TotalSize);
            AddFilesForDisplay("Windows Explorer - Jump List - Automatic", size, allFiles, "", bitmap);

        }

        if (Directory.Exists(customDest))
        {
            List<FileInfoData> allFiles = new();
            foreach (var file in Directory.GetFiles(customDest))
            {
                allFiles.Add(getFileInfoData(file));
            }

            long size = allFiles.Sum(f => f.TotalSize);
            AddFilesForDisplay("Windows Explorer - Jump List - Custom", size, allFiles,"", bitmap);
        }

    }
    #endregion
}
