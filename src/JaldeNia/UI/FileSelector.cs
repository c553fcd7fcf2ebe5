#region + Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using TenTec.Windows.iGridLib;

using JaldeNia.IO;
using JaldeNia.Collections;

#endregion

namespace JaldeNia.UI
{
    /// <summary>
    /// User control used to display a list of documents to be processed
    /// </summary>
    public class FileSelector : UserControl
    {
        /// <summary>
        /// Class for storing file filters
        /// </summary>
        private class FileFilter
        {
            /// <summary>
            /// Get/set file filter title
            /// </summary>
            public string Title {get;set;}
            /// <summary>
            /// Get/set file filter mask (ex: "*.pdf; *.tiff")
            /// </summary>
            public string Mask {get;set;}

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="title"></param>
            /// <param name="mask"></param>
            public FileFilter(string title,string mask)
            {
                Title = title;
                Mask = mask;
            }
        }

        /// <summary>
        /// Class for storing localizable UI strings for FileSelector user control
        /// </summary>
        public class UiStrings
        {
            FileSelector    _control;

            string _addFilesButtonTip;
            string _addFolderButtonTip;
            string _removeSelFilesButtonTip;
            string _clearFilesButtonTip;

            string _selectFilesDialogTitle = "Select files";
            string _selectFolderDialogTitle = "Select a folder containing files to process";
            
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="parent"></param>
            public UiStrings(FileSelector parent)
            {
                _control = parent;
            }
            /// <summary>
            /// Get/set message displayed in the tooltip for Add Files button
            /// </summary>
            public string AddFilesButtonTip
            {
                get { return _addFilesButtonTip ?? string.Empty; }
                set 
                { 
                    _addFilesButtonTip = value;
                    SetTooltip(_control.btnAddFiles,_addFilesButtonTip);
                }
            }
            /// <summary>
            /// Get/set message displayed in the tooltip for Add Folder button
            /// </summary>
            public string AddFolderButtonTip
            {
                get { return _addFolderButtonTip ?? string.Empty; }
                set 
                { 
                    _addFolderButtonTip = value;
                    SetTooltip(_control.btnAddFolder,_addFolderButtonTip);
                }
            }
            /// <summary>
            /// Get/set message displayed in the tooltip for Remove Selected Files button
            /// </summary>
            public string RemoveSelectedFilesButtonTip
            {
                get { return _removeSelFilesButtonTip ?? string.Empty; }
                set 
                { 
                    _removeSelFilesButtonTip = value;
                    SetTooltip(_control.btnRemoveSelFiles,_removeSelFilesButtonTip);
                }
            }
            /// <summary>
            /// Get/set message displayed in the tooltip for Clear Files button
            /// </summary>
            public string ClearFilesButtonTip
            {
                get { return _clearFilesButtonTip ?? string.Empty; }
                set 
                { 
                    _clearFilesButtonTip = value;
                    SetTooltip(_control.btnClearFiles,_clearFilesButtonTip);
                }
            }
            /// <summary>
            /// Get/set message for the Open File File Select dialog title
            /// </summary>
            public string SelectFilesDialogTitle
            {
                get { return _selectFilesDialogTitle ?? string.Empty; }
                set { _selectFilesDialogTitle = value; }
            }
            /// <summary>
            /// Get/set message for the Select Folder File Select dialog title
            /// </summary>
            public string SelectFolderDialogTitle
            {
                get { return _selectFolderDialogTitle ?? string.Empty; }
                set { _selectFolderDialogTitle = value; }
            }
            /// <summary>
            /// Sets tooltip value for the specified control using the tool tip control
            /// defined in the instance property for this class.
            /// </summary>
            /// <param name="ctl"></param>
            /// <param name="tooltipText"></param>
            private void SetTooltip(Control ctl,string tooltipText)
            {
                // Parent may be null when UiStrings is constructed with null, in which case
                // strings are stored but never shown.
                if(_control == null)
                {
                    return;
                }
                var toolTip = _control.ToolTipControl;
                // Strings set before a ToolTip is assigned are kept and applied later by the
                // ToolTipControl setter.
                if(toolTip != null)
                {
                    toolTip.SetToolTip(ctl,tooltipText);
                }
            }
        }

        #region + Fields

        private bool                        _isFormLoaded;
        private iGCellStyle                 _defaultFileGridCellStyle = new iGCellStyle(true);
        private Dictionary<string,bool>     _controlEnabledStates;
        private bool                        _performingLongOperation;
        private CancellationTokenSource     _cancellationTokenSource;
        private TaskScheduler               _uiTaskScheduler;
        private TaskScheduler               _newThreadScheduler;
        private UiStrings                   _uiStrings;
        private ToolTip                     _toolTip;
        private bool                        _showLocationColumn;

        private IContainer                  components = null;
        private iGrid                       ctlFileList;
        private iGCellStyle                 iGrid1DefaultCellStyle;
        private iGColHdrStyle               iGrid1DefaultColHdrStyle;
        private iGCellStyle                 iGrid1RowTextColCellStyle;
        private Button                      btnClearFiles;
        private Button                      btnRemoveSelFiles;
        private Button                      btnAddFolder;
        private Button                      btnAddFiles;
        private OpenFileDialog              openFileDialog1;
        private FolderBrowserDialog         folderBrowserDialog1;
        private FormProgressIndicator       ctlProgressIndicator;

        #endregion

        #region + Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public FileSelector()
        {
            InitializeComponent();
            _uiStrings = new UiStrings(this);
            LocalizeUi();

            InitializeFileListGrid(ctlFileList);

            // The progress indicator is created visible by the designer and hidden until a
            // background load starts.
            HideLoadingBox();

            Load += (sender,args) =>
            {
                _isFormLoaded = true;
                this.LayoutControls();
            };

            this.Resize += (sender,args) =>
            {
                this.LayoutControls();
            };

            btnAddFiles.Click						+= OnAddDocumentButtonClick;
            ctlFileList.RequestCellToolTipText      += OnFileGridRequestCellTooltip;
            btnAddFolder.Click						+= OnAddFromFolderButtonClick;
            btnRemoveSelFiles.Click					+= OnRemoveDocumentButtonClick;
            btnClearFiles.Click						+= OnClearDocumentsButtonClick;
            ctlProgressIndicator.CancelButtonClick  += (sender,args) =>
                                                {
                                                    // The cancel button is only honoured while a
                                                    // background load is running; at other times the
                                                    // click is ignored here.
                                                    if(_performingLongOperation && _cancellationTokenSource != null)
                                                    {
                                                        _cancellationTokenSource.Cancel();
                                                    }
                                                };

            // Sets initial button states for the empty grid before any files are added.
            OnDocumentListUpdate();
        }

        #endregion

        #region + Properties And Events

        /// <summary>
        /// Event fired before selected file grid rows are being removed from the 
        /// file grid.  The event allows an event subscriber to cancel the operation,
        /// if required.
        /// </summary>
        public event EventHandler<CancelEventArgs> BeforeRemoveSelectedFiles;

        /// <summary>
        /// Event fired before all file grid rows are being removed from the 
        /// file grid.  The event allows an event subscriber to cancel the operation,
        /// if required.
        /// </summary>
        public event EventHandler<CancelEventArgs> BeforeClearFiles;

        /// <summary>
        /// Event fired when user has selected to load files from a directory that has subfolders.
        /// The event alows an event subscriber to specify if files from subfolders should also be loaded.
        /// </summary>
        public event EventHandler<ProcessSubfoldersEventArgs> ProcessSubfoldersPrompt;

        /// <summary>
        /// Event fired when file list has been changed (files have been added or removed)
        /// </summary>
        public event EventHandler<EventArgs> FilesChanged;

        /// <summary>
        /// Event fired when the user selects to cancel an asynchronous operation, such as when
        /// a group of documents is being loaded from a folder which has subfolders.
        /// CancelAsynchronousOperation can be called programmatically to raise this event.
        /// </summary>
        public event EventHandler<EventArgs> CancelAsynchOperation;
        
        /// <summary>
        /// Returns an object which can be used to localize messages within the control
        /// </summary>
        [Category("Behavior"),
        Description("UiStrings object responsible for storing localizable strings."),
        Browsable(false)]
        public UiStrings LocalizableStrings
        {
            get
            {
                return _uiStrings;
            }
        }
        /// <summary>
        /// Provides access to the tooltip responsible for displaying tooltips for inner controls
        /// This allows tooltips to be localized.
        /// </summary>
        [Category("Behavior"),
        Description("ToolTip control responsible for displaying tooltips for inner controls.")]
        public ToolTip  ToolTipControl
        {
            get { return _toolTip; }
            set {
                  _toolTip = value;
                  // Applies the current strings to the new tooltip at once; empty strings are used
                  // for tips never set.
                  if(_toolTip != null && LocalizableStrings != null)
                  {
                    _toolTip.SetToolTip(this.btnAddFiles,LocalizableStrings.AddFilesButtonTip);
                    _toolTip.SetToolTip(this.btnAddFolder,LocalizableStrings.AddFolderButtonTip);
                    _toolTip.SetToolTip(this.btnRemoveSelFiles,LocalizableStrings.RemoveSelectedFilesButtonTip);
                    _toolTip.SetToolTip(this.btnClearFiles,LocalizableStrings.ClearFilesButtonTip);
                  }
                }
        }
        /// <summary>
        /// Private reference to file filters
        /// </summary>
        List<FileFilter>    _fileFilters;
        
        /// <summary>
        /// Allows a developer to add a file filter to a list of filters supported in the user grid
        /// </summary>
        /// <param name="title"></param>
        /// <param name="mask"></param>
        public void AddFileFilter(string title,string mask)
        {
            // Empty strings are rejected as well as null, because an empty title or mask would
            // produce a malformed dialog filter.
            if(string.IsNullOrEmpty(title))
            {
                throw new ArgumentNullException("title");
            }
            if(string.IsNullOrEmpty(mask))
            {
                throw new ArgumentNullException("mask");
            }
            if(_fileFilters == null)
            {
                _fileFilters = new List<FileFilter>();
            }
            _fileFilters.Add(new FileFilter(title,mask));
        }

        
        /// <summary>
        /// Gets an array of document filenames that are currently queued for processing
        /// </summary>
        [Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<string>   SelectedFiles
        {
            get
            {
                // A new list is built on each read from the grid rows; case-insensitive duplicates
                // appear once and the order follows HashSet enumeration.
                return GetUniqueDocumentsFromFileGrid().ToList();
            }
        }
        /// <summary>
        /// Returns a count of selected files
        /// </summary>
        [Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SelectedFileCount
        {
            get
            {
                // Counts grid rows, not unique paths, so it can differ from SelectedFiles.Count.
                return this.ctlFileList.Rows.Count;
            }
        }
        /// <summary>
        /// Clear all queued documents from the file list
        /// </summary>
        public void    ClearSelectedFiles()
        {
            ctlFileList.Rows.Clear();
            OnDocumentListUpdate();
            OnFilesChanged();
        }
        /// <summary>
        /// Returns true if an asynchronous operation is in progress
        /// </summary>
        [Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool InProgress 
        {
            get
            {
                return _performingLongOperation;
            }
        }

        /// <summary>
        /// Get/set flag indicating if location should be displayed
        /// For a folder
        /// </summary>
        public bool ShowLocationColumn 
        {
            get
            {
                return this._showLocationColumn;
            }
            set
            {
                // Unchanged values return early, skipping the column resize.
                if(value == _showLocationColumn)
                {
                    return;
                }
                this._showLocationColumn = value;
                // Index 1 is the "path" column created in InitializeFileListGrid; the columns are
                // resized so the name column takes the freed space.
                ctlFileList.Cols[1].Visible = _showLocationColumn;
                AutoSizeGridColumns();
            }
        }

        /// <summary>
        /// Cancels asynchronous operation currently happening with the control.
        /// If no asynchronous operation is currently in progress, a handler for
        /// CancelAsynchOperation event will be called.
        /// </summary>
        public void CancelAsynchronousOperation()
        {
            // With nothing running, the event is raised directly so listeners still receive a
            // cancel notification.
            if(!_performingLongOperation)
            {
                OnCancelAsynchOperation();
                return;
            }

            // During a running load only the token is signalled; the event itself is raised later
            // by the continuation when the task ends canceled.
            if(_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Raises FilesChanged event
        /// </summary>
        protected virtual void OnFilesChanged()
        {
            var eventObj = this.FilesChanged;
            if(eventObj != null)
            {
                eventObj(this,new EventArgs());
            }
        }
        /// <summary>
        /// Raises CancelAsynchOperation event. This method is called when the user
        /// clicks cancel on asynchronous operation and when the FileSelect code then
        /// needs to notify listeners that an aysync operation was cancelled.  This method
        /// is also called when CancelAsynchronousOperation is called and no async operation
        /// is currently running.
        /// </summary>
        protected virtual void OnCancelAsynchOperation()
        {
            var eventObj = this.CancelAsynchOperation;
            if(eventObj != null)
            {
                eventObj(this,new EventArgs());
            }
        }
        /// <summary>
        /// Raises BeforeRemoveSelectedFiles event. Returns value based on
        /// CancelEventArgs.Cancel value set in event subscriber.
        /// </summary>
        /// <returns></returns>
        protected virtual bool OnBeforeRemoveSelectedFiles()
        {
            var eventObj = this.BeforeRemoveSelectedFiles;
            if(eventObj != null)
            {
                var argsObj = new CancelEventArgs();
                eventObj(this,argsObj);
                return !argsObj.Cancel;
            }

            // With no subscriber the removal always proceeds.
            return true;
        }
        /// <summary>
        /// Raises BeforeClearFiles event. Returns value based on
        /// CancelEventArgs.Cancel value set in event subscriber.
        /// </summary>
        /// <returns></returns>
        protected virtual bool OnBeforeClearFiles()
        {
            var eventObj = this.BeforeClearFiles;
            if(eventObj != null)
            {
                var argsObj = new CancelEventArgs();
                eventObj(this,argsObj);
                return !argsObj.Cancel;
            }

            return true;
        }
        /// <summary>
        /// Raises ProcessSubfolders event. Returns value based on
        /// ArgsEvent.ProcessSubfolders value set in event subscriber.
        /// </summary>
        /// <returns></returns>
        protected virtual bool OnProcessSubfoldersPrompt()
        {
            var eventObj = ProcessSubfoldersPrompt;
            if(eventObj != null)
            {
                var argsObj = new ProcessSubfoldersEventArgs();
                eventObj(this,argsObj);
                return argsObj.ProcessSubfolders;
            }

            // Without a subscriber subfolders are never included.
            return false;
        }
        #endregion

        #region + Private

        /// <summary>
        /// Returns a list of file filters that should be used when adding files for processing.
        /// If no file filters were specified using AddFileFilter method, then
        /// returns a dummy filter which allows all file types.
        /// </summary>
        List<FileFilter> FileFilters
        {
            get
            {
                // When no filters were added, a single "*.*" filter is returned on each read; this
                // list is never stored in _fileFilters.
                if(_fileFilters == null || _fileFilters.Count == 0)
                {
                    return new List<FileFilter>()
                        {
                           new FileFilter("All files","*.*")
                        };
                }

                return _fileFilters;
            }
        }
        /// <summary>
        /// Automatically resizes all columns in the file grid so that all
        /// available space will be taken by columns.
        /// </summary>
        private void AutoSizeGridColumns()
        {
            if(ctlFileList.Cols.Count == 0)
            {
                return;
            }

            // Subtracts the scrollbar width and a margin so columns fit without a horizontal
            // scrollbar; e.g. 365 client width, 17 scrollbar: 340, split 170/170 with the location
            // column shown.
            int availWidth = this.ctlFileList.ClientRectangle.Width - ctlFileList.VScrollBar.Width - 8;
            if(this.ShowLocationColumn)
            {
                // An odd width rounds both halves up; e.g. 341 * 0.5 = 170.5 gives 170 each under
                // banker's rounding of Convert.ToInt32.
                ctlFileList.Cols[0].Width = Convert.ToInt32(availWidth * 0.5);
                ctlFileList.Cols[1].Width = Convert.ToInt32(availWidth * 0.5);
            }
            else
            {
                ctlFileList.Cols[0].Width = availWidth;
            }
        }
        /// <summary>
        /// Manage displaying of control
        /// </summary>
        private void LayoutControls()
        {
            // Layout is skipped until Load, since Resize can fire during construction before the
            // size is final.
            if(!_isFormLoaded)
            {
                return;
            }

            //Buttons on the right of the control
            var btnList = new Button[] {btnAddFiles,btnAddFolder,btnRemoveSelFiles,btnClearFiles};
            // Buttons share one width, capped at a third of the control width, so a long localized
            // label cannot push the grid out.
            ControlLayoutHelpers.AutosizeSinglelineButtonsSameWidth(btnList,(this.ClientSize.Width / 3));
            ControlLayoutHelpers.OffsetLeftFromContainerEdge(btnAddFiles,this);
            ControlLayoutHelpers.ArrangeControlsInColumn(btnList);

            ctlProgressIndicator.CenterInsideParent();

            //File grid
            ControlLayoutHelpers.AdjustWidthUpToControlEdge(ctlFileList,btnAddFiles);
            ControlLayoutHelpers.AdjustHeightToFillContainer(ctlFileList,this,4);
            AutoSizeGridColumns();            
        }

        /// <summary>
        /// Setup list of queued documents
        /// </summary>
        private void InitializeFileListGrid(iGrid grid)
        {
            if(grid == null)
            {
                throw new ArgumentNullException("grid");
            }
        
            grid.RowMode = true;
            grid.RowResizeMode = iGRowResizeMode.None;
            grid.SelectionMode = iGSelectionMode.MultiExtended;

            //Hide RowHeader
            grid.RowHeader.Visible = false;
            grid.RowHeader.Appearance = iGControlPaintAppearance.Flat;

            //Selection event handler
            grid.SelectionChanged +=    OnFileListGridSelectionChanged;

            //Manage tab key
            grid.KeyDown +=         (sender,args) =>
                                {
                                    if(args.KeyCode == Keys.Tab)
                                    {
                                        GridHelpers.HandleGridTabKey((iGrid)sender,this.ProcessTabKey,args.Shift);
                                        args.Handled = true;
                                    }
                                };


            //Setup default file grid cell style
            _defaultFileGridCellStyle.TextAlign = iGContentAlignment.TopLeft;
            _defaultFileGridCellStyle.ReadOnly = iGBool.True;
            
            try
            {
                grid.BeginUpdate();

                int availWidth = grid.ClientRectangle.Width - grid.VScrollBar.Width - 4;
                //Document grid column
                var col = grid.Cols.Add("name",PdfImageExtractor.Properties.Resources.FileSelector_GridColumn_FileName);
                col.CellStyle = _defaultFileGridCellStyle;
                col.SortType = iGSortType.None;
                col.AllowMoving = false;
                col.AllowGrouping = false;
                col.AllowSizing = true;
                col.MinWidth = 100;
                col.Width =	Convert.ToInt32(availWidth * 0.5);
                col.ColHdrStyle.TextAlign = iGContentAlignment.MiddleCenter;

                //Document path
                col = grid.Cols.Add("path",PdfImageExtractor.Properties.Resources.FileSelector_GridColumn_Location);
                col.CellStyle = _defaultFileGridCellStyle;
                col.SortType = iGSortType.None;
                col.AllowMoving = false;
                col.AllowGrouping = false;
                col.AllowSizing = true;
                col.MinWidth = 100;
                col.Width =	Convert.ToInt32(availWidth * 0.5);
                col.ColHdrStyle.TextAlign = iGContentAlignment.MiddleCenter;
                col.Visible = false;
            }
            finally
            {
                grid.EndUpdate();
            }

            // Row height is computed after the columns and cell style exist, so it fits the
            // configured font.
            grid.DefaultRow.Height = grid.GetPreferredRowHeight(true,true);

            grid.DoAutoResizeCols();
        }


        /// <summary>
        /// Sets localized strings for control
        /// </summary>
        private void LocalizeUi()
        {
            //Buttons
            btnAddFiles.Text = PdfImageExtractor.Properties.Resources.FileSelector_Button_AddFiles;
            btnAddFolder.Text = PdfImageExtractor.Properties.Resources.FileSelector_Button_AddFolder;
            btnRemoveSelFiles.Text = PdfImageExtractor.Properties.Resources.FileSelector_Button_Remove;
            btnClearFiles.Text = PdfImageExtractor.Properties.Resources.FileSelector_Button_Clear;
        }

        /// <summary>
        /// Gets path to a document from a specified row in the grid
        /// of queued documents.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private string GetProcessableFileForFileGridRow(iGRow row)
        {
            if(row == null)
            {
                return null;
            }

            // The full path lives in AuxValue of the name cell; Value holds only the file name
            // shown to the user.
            return (row.Cells[0].AuxValue as string);
        }

        /// <summary>
        /// Get a list of unique fully qualified processable Document objects for each
        /// file grid row
        /// </summary>
        /// <returns></returns>
        private HashSet<string>	GetUniqueDocumentsFromFileGrid()
        {
            // Case-insensitive, so "C:\A.pdf" and "c:\a.pdf" count as one document, matching
            // Windows path comparison.
            var uniqueDocuments = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            string fullFilepath;
            //Retrieve processable file for each file grid row
            foreach(iGRow row in this.ctlFileList.Rows)
            {
                fullFilepath = GetProcessableFileForFileGridRow(row);
                //Add processable file if not null and file has not already been selected for processing
                if(fullFilepath != null)
                {
                    // Rows whose AuxValue is not a string are skipped, so SelectedFiles can hold
                    // fewer entries than SelectedFileCount.
                    uniqueDocuments.Add(fullFilepath);
                }
            }

            return uniqueDocuments;
        }

        /// <summary>
        /// Finishes adding documents from a task that had to be run on a background
        /// thread because it contained a folder that contains subfolders.
        /// </summary>
	    private void	FinishLoadingFilesFromFolder(Task<List<string>>	previousTask)
	    {
            // A faulted or canceled task does not add files; a fault is shown and logged. Both
            // paths fall through to StopLongOperation so the UI is re-enabled and the
            // long-operation fields are reset.
            if(previousTask.IsFaulted)
            {
                if(previousTask.Exception != null)
                {
                    var exceptionObj = previousTask.Exception.Flatten().InnerException;
                    PdfImageExtractor.AppExceptionHandler.HandleException(exceptionObj);
                }
            }
            else if(previousTask.IsCanceled)
            {   
                // The CancelAsynchOperation event is raised only when the task ended in the
                // Canceled state; a scan that returns early on cancellation without throwing
                // completes normally and its partial result is added.
                this.OnCancelAsynchOperation();
            }
            else
            {
                // The overload with reEnableUi true restores the UI and resets state itself, so
                // this path returns early to avoid a second restore in StopLongOperation.
                FinishLoadingFilesFromFolder(previousTask.Result,true);
                return;
            }
            
            this.StopLongOperation();
	    }

        /// <summary>
        /// Adds files obtained from a specified folder to the file grid.  The last parameter
        /// specifies if UI should be updated (performed when running on a background thread).
        /// </summary>
        /// <param name="folderDocuments"></param>
        /// <param name="reEnableUi">
        /// Set this to true if controls should be disabled/enabled on UI thread.
        /// </param>
        private void	FinishLoadingFilesFromFolder(List<string> folderDocuments,bool reEnableUi)
        {
		    try
		    {	
			    // Only when controls were disabled for a background load; restoring from the
			    // dictionary saved at the start of the operation.
			    if(reEnableUi)
			    {
				    //Restore states of controls
				    HideLoadingBox();
                    ControlEnabledStates.RestoreContainerControlEnabledStates(this,_controlEnabledStates);
			    }

			    //Insert items into document list.
			    if(folderDocuments != null)
			    {
				    AddFilesToFileGrid(folderDocuments);
			    }
		    }
		    finally
		    {
                // Runs even if restoring controls or adding files throws, so InProgress never
                // stays true and the cancel handler never signals a stale token source.
                _performingLongOperation = false;
                _cancellationTokenSource = null;
                _uiTaskScheduler = null;
                _newThreadScheduler = null;
		    }
	    }        
        /// <summary>
        /// Add new approved document objects to the file list.  This method assumes that passed in document
        /// objects are unique and are ok to be added to the list.
        /// </summary>
        /// <param name="filePaths"></param>
        private void AddFilesToFileGrid(List<string> filePaths)
        {
            // Null or empty input adds nothing and raises no FilesChanged.
            if(filePaths == null || filePaths.Count == 0)
            {
                return;
            }

            //Return the core list of document names which should be added to the grid    
            var existingDocs = GetUniqueDocumentsFromFileGrid();
            var filesToAdd = CollectionHelpers.GetUniqueItems(filePaths,existingDocs);

            //No files to add
            if(filesToAdd.Count == 0)
            {
                return;
            }

            try
            {
                //Avoid flicker while updating
                ctlFileList.BeginUpdate();

                //Add fully qualified document paths to proper grid (value of Aux Value property a row cache is retrieved by when 
                //we need to know fully qualified path).
                foreach(var filePath in filesToAdd)
                {
                    AddFileObjToFileGrid(filePath);
                }
            }
            catch(Exception ex)
            {
                PdfImageExtractor.AppExceptionHandler.HandleException(ex);
            }
            finally
            {
                //Resume grid updates and raise necessary events
                ctlFileList.EndUpdate();        
                // Runs even after a failure so button states and FilesChanged reflect whatever
                // rows were actually added.
                OnDocumentListUpdate();
                OnFilesChanged();
            }
        }


        /// <summary>
        /// Add a fully qualified path to the specified file to a list of files in the
        /// GRID containing queued documents.
        /// </summary>
        /// <param name="filePath"></param>
        private void AddFileObjToFileGrid(string filePath)
        {
            if(string.IsNullOrEmpty(filePath))
            {
                return;
            }
            var filename = System.IO.Path.GetFileName(filePath);

            //Skip temporary files created by Microsoft Word or Excel
            if(filename.StartsWith("~$"))
            {
                return;
            }

            iGRow       row;
            row = ctlFileList.Rows.Add();
            // Column 0 shows the file name; column 1 holds the folder, matching the "name" and
            // "path" columns added in InitializeFileListGrid.
            row.Cells[0].Value = filename;
            row.Cells[0].AuxValue = filePath;
            // Column 1 is always filled, even while hidden, so toggling ShowLocationColumn needs
            // no repopulation.
            row.Cells[1].Value = System.IO.Path.GetDirectoryName(filePath);
        }
        /// <summary>
        /// Performs processing when the document list has been updated.  This method updates
        /// the state of list management buttons.
        /// </summary>
        private void OnDocumentListUpdate()
        {
            bool haveDocuments = (ctlFileList.Rows.Count > 0);
            btnClearFiles.Enabled = haveDocuments;
            // Remove needs a selection; Clear needs only rows.
            btnRemoveSelFiles.Enabled = (haveDocuments && ctlFileList.SelectedRows.Count > 0);
        }
        /// <summary>
        /// Re-enables controls if user cancels.
        /// This method performs method stop processing required after an asynchronous
        /// operation has been performed by the control.
        /// </summary>
	    private void        StopLongOperation()
        {
            try
            {
                HideLoadingBox();
                ControlEnabledStates.RestoreContainerControlEnabledStates(this,_controlEnabledStates);
            }
            finally
            {
                // Same reset as in FinishLoadingFilesFromFolder; runs in finally so a failure
                // while restoring controls still ends the long operation.
                _performingLongOperation = false;
                _cancellationTokenSource = null;
                _uiTaskScheduler = null;
                _newThreadScheduler = null;
            }
        }
        /// <summary>
        /// Displays the loading box
        /// </summary>
        private void    ShowLoadingBox()
        {
            // Hidden while resized and centred so it is not drawn at the old size; the size is
            // capped at 300x100 but shrinks with small controls, e.g. a 250x100 control gives
            // 230x80.
            ctlProgressIndicator.Visible = false;
            ctlProgressIndicator.Width = System.Math.Min(this.ClientSize.Width - 20,300);
            ctlProgressIndicator.Height = System.Math.Min(this.ClientSize.Height - 20,100);
            ctlProgressIndicator.CenterInsideParent();
            ctlProgressIndicator.Enabled = true;
            ctlProgressIndicator.Text = PdfImageExtractor.Properties.Resources._Std_Progress_LoadingWait;
            ctlProgressIndicator.Visible = true;
            ctlProgressIndicator.BringToFront();
        }
        /// <summary>
        /// Hides the loading box
        /// </summary>
        private void    HideLoadingBox()
        {
            ctlProgressIndicator.Visible = false;
        }
        #endregion

        #region + Event Handlers

        /// <summary>
        /// Handles SelctionChanged event for the selection list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void    OnFileListGridSelectionChanged(object sender,EventArgs args)
        {
            OnDocumentListUpdate();
        }
        /// <summary>
        /// btnAddFiles Click event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void    OnAddDocumentButtonClick(object sender, EventArgs args)
        {
            string	dialogFilter = String.Empty;

            //Create a list of mask that will be used to select
            //supported file types.
            foreach(var filter in FileFilters)
            {
                //Multiple filters
                if(dialogFilter != String.Empty)
                {
                    dialogFilter += "|";
                }
                dialogFilter += string.Format("{0}|{1}",filter.Title,filter.Mask);
            }

            CommonControlHelpers.SelectFiles(this.openFileDialog1,
                                             LocalizableStrings.SelectFilesDialogTitle,
                                             dialogFilter,
                                             AddFilesToFileGrid,
                                             true,
                                             true);
        }
        
        /// <summary>
        /// Handles RemoveDocument button click event
        /// </summary>
        /// <param name="args"></param>
        private void OnRemoveDocumentButtonClick(object sender, EventArgs args)
        {
            //Give others a chance to cancel this event
            if(!this.OnBeforeRemoveSelectedFiles())
            {
                return;
            }

            // Update and FilesChanged happen only if rows were reported removed.
            if(GridHelpers.RemoveSelectedRows(ctlFileList))
            {
                OnDocumentListUpdate();
                OnFilesChanged();
            }
        }
        /// <summary>
        /// Handles clear documents button click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnClearDocumentsButtonClick(object sender, EventArgs args)
        {
            // An empty grid returns before BeforeClearFiles is raised, so subscribers are not
            // asked about a no-op.
            if(ctlFileList.Rows.Count == 0)
            {
                return;
            }
            //Give others a chance to cancel this event
            if(!this.OnBeforeClearFiles())
            {
                return;
            }
            ctlFileList.Rows.Clear();   
            OnDocumentListUpdate();
            OnFilesChanged();
        }

        /// <summary>
        /// Returns tooltip which can be displayed when user hovers over a cell
        /// in the file grid.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void    OnFileGridRequestCellTooltip(object sender,iGRequestCellToolTipTextEventArgs args)
        {
            //Only show tooltip for the 1st column
            if(args.ColIndex != 0)
            {
                return;
            }

            // Shows the full path as the tooltip of the name column, where only the file name is
            // displayed.
            var fullFilepath = this.GetProcessableFileForFileGridRow(this.ctlFileList.Rows[args.RowIndex]);

            if(fullFilepath != null)
            {
                args.Text = fullFilepath;
            }
        }
        /// <summary>
        /// Handles the AddFromFolderButton click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
	    private void	OnAddFromFolderButtonClick(object sender,EventArgs args)
	    {
            folderBrowserDialog1.Description = LocalizableStrings.SelectFolderDialogTitle;
            folderBrowserDialog1.ShowNewFolderButton = false;
            var result = folderBrowserDialog1.ShowDialog();

            if(result == DialogResult.OK)
		    {
			    // Determine if methods should also look into subfolders of the selected folder.
			    bool processSubfolders = false;

			    // Check to see if the selected directory has subdirectories. If it does, find
			    // out if the user wants to include the subdirectories in the parse and attempt to populate the grid.
				if(FileFolderHelpers.DirectoryHasSubfolders(folderBrowserDialog1.SelectedPath))
				{
					// Confirm with the user that they want to include subfolders. 
                    processSubfolders = OnProcessSubfoldersPrompt();
				}
		    
                //Document masks which are allowed to be loaded
                var	masks = String.Join("; ",this.FileFilters.Select((f) => {return f.Mask;}));
                    
                //Create file extension regular expressions based on the mask passed in
                var extensionMatchers = FileFolderHelpers.GetDocumentExtensionRegexMatchers(masks);

                // Enabled states are captured before any control is disabled, so the restore after
                // loading returns each control to the state it had before the operation rather
                // than to all enabled.
                _controlEnabledStates = ControlEnabledStates.SaveContainerControlEnabledStates(this);
                _cancellationTokenSource = new CancellationTokenSource();
                _performingLongOperation = true;

                //If we are currently on a UI thread, run this task on a new thread
				if((processSubfolders) && (SynchronizationContext.Current != null))
				{		
                    // The progress indicator is excluded by name so its cancel button stays
                    // clickable while everything else is disabled.
                    ControlEnabledStates.DisableContainerControls(this,new string[] {this.ctlProgressIndicator.Name});
                    ShowLoadingBox();

                    // The token is passed both to the task constructor and to the directory scan:
                    // cancelling before Start makes the task canceled outright, cancelling during
                    // the scan depends on the scan observing the token.
                    var task = new Task<List<string>>(() => 
                                                      {
                                                          return FileFolderHelpers.GetDirectoryFiles(folderBrowserDialog1.SelectedPath,
                                                                                                                   processSubfolders,
                                                                                                                   extensionMatchers,
                                                                                                                   _cancellationTokenSource.Token);
                                                      },
                                                      _cancellationTokenSource.Token,
                                                      TaskCreationOptions.LongRunning);

                    // Runs on the UI thread via the captured synchronization context, so the
                    // continuation can touch controls and restore their enabled states; the same
                    // context is also where the long-operation fields are cleared.
                    task.ContinueWith(FinishLoadingFilesFromFolder,
                                      TaskScheduler.FromCurrentSynchronizationContext());

                    task.Start();
					return;
				}

				// Directory has no sub-directories, or user currently performs this method
                // on a background thread.
				var docPaths = FileFolderHelpers.GetDirectoryFiles(folderBrowserDialog1.SelectedPath,
                                                                   processSubfolders,
                                                                   extensionMatchers,
                                                                   System.Threading.CancellationToken.None);
                // Clears _performingLongOperation and the token source set just above, even though
                // no background work was started.
                FinishLoadingFilesFromFolder(docPaths,false);
		    }
	    }

        #endregion

        #region + Component Designer

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the inner controls
        /// </summary>
        private void InitializeComponent()
        {
            this.ctlFileList = new iGrid();
            this.iGrid1DefaultCellStyle = new iGCellStyle(true);
            this.iGrid1DefaultColHdrStyle = new iGColHdrStyle(true);
            this.iGrid1RowTextColCellStyle = new iGCellStyle(true);
            this.btnClearFiles = new Button();
            this.btnRemoveSelFiles = new Button();
            this.btnAddFolder = new Button();
            this.btnAddFiles = new Button();
            this.openFileDialog1 = new OpenFileDialog();
            this.folderBrowserDialog1 = new FolderBrowserDialog();
            this.ctlProgressIndicator = new FormProgressIndicator();
            ((ISupportInitialize)(this.ctlFileList)).BeginInit();
            this.SuspendLayout();
            // 
            // ctlFileList
            // 
            this.ctlFileList.DefaultCol.CellStyle = this.iGrid1DefaultCellStyle;
            this.ctlFileList.DefaultCol.ColHdrStyle = this.iGrid1DefaultColHdrStyle;
            this.ctlFileList.Location = new Point(3, 3);
            this.ctlFileList.Name = "ctlFileList";
            this.ctlFileList.Size = new Size(365, 166);
            this.ctlFileList.TabIndex = 0;
            // 
            // btnClearFiles
            // 
            this.btnClearFiles.Location = new Point(374, 91);
            this.btnClearFiles.Name = "btnClearFiles";
            this.btnClearFiles.Size = new Size(75, 23);
            this.btnClearFiles.TabIndex = 8;
            this.btnClearFiles.Text = "Clear";
            this.btnClearFiles.UseVisualStyleBackColor = true;
            // 
            // btnRemoveSelFiles
            // 
            this.btnRemoveSelFiles.Location = new Point(374, 62);
            this.btnRemoveSelFiles.Name = "btnRemoveSelFiles";
            this.btnRemoveSelFiles.Size = new Size(75, 23);
            this.btnRemoveSelFiles.TabIndex = 7;
            this.btnRemoveSelFiles.Text = "Remove";
            this.btnRemoveSelFiles.UseVisualStyleBackColor = true;
            // 
            // btnAddFolder
            // 
            this.btnAddFolder.Location = new Point(374, 33);
            this.btnAddFolder.Name = "btnAddFolder";
            this.btnAddFolder.Size = new Size(75, 23);
            this.btnAddFolder.TabIndex = 6;
            this.btnAddFolder.Text = "Add folder...";
            this.btnAddFolder.UseVisualStyleBackColor = true;
            // 
            // btnAddFiles
            // 
            this.btnAddFiles.Location = new Point(374, 4);
            this.btnAddFiles.Name = "btnAddFiles";
            this.btnAddFiles.Size = new Size(75, 23);
            this.btnAddFiles.TabIndex = 5;
            this.btnAddFiles.Text = "Add files...";
            this.btnAddFiles.UseVisualStyleBackColor = true;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // ctlProgressIndicator
            // 
            this.ctlProgressIndicator.BorderColor = Color.Black;
            this.ctlProgressIndicator.BorderStyle = BorderStyle.Fixed3D;
            this.ctlProgressIndicator.Location = new Point(102, 53);
            this.ctlProgressIndicator.MinimumSize = new Size(100, 4);
            this.ctlProgressIndicator.Name = "ctlProgressIndicator";
            this.ctlProgressIndicator.ShowCancelButton = true;
            this.ctlProgressIndicator.Size = new Size(213, 76);
            this.ctlProgressIndicator.TabIndex = 9;
            this.ctlProgressIndicator.Text = "Loading...";
            // 
            // FileSelector
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.ctlProgressIndicator);
            this.Controls.Add(this.btnClearFiles);
            this.Controls.Add(this.btnRemoveSelFiles);
            this.Controls.Add(this.btnAddFolder);
            this.Controls.Add(this.btnAddFiles);
            this.Controls.Add(this.ctlFileList);
            this.MinimumSize = new Size(250, 100);
            this.Name = "FileSelector";
            this.Size = new Size(470, 176);
            ((ISupportInitialize)(this.ctlFileList)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
