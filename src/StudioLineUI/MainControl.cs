/*
 * Builds the main studio screen in code. A toolbar, a bottom bar, a right bar and five tabs are
 * docked in one panel, and a crop overlay, a hint box and a slide-show canvas are stacked over it
 * in a single grid cell. The host pushes state in through small setters; some flip visibility,
 * select tabs or look up named elements, while most only record values. Preview pictures arrive as
 * COM streams, which PreviewWindow.Read copies into memory before WPF or GDI+ decodes them.
 * Auxiliary windows are cached by key and leave the cache when closed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using Image = System.Windows.Controls.Image;

namespace StudioLineUI
{
	public enum StudioLineRoom
	{
	}

	/// <summary>
	/// Status strip whose settings label is docked right and stays hidden until ShowIASettings is
	/// called; the directory name takes the remaining width.
	/// </summary>
	public class BottomBar : DockPanel
	{
		readonly TextBlock dirName = new TextBlock { Name = "CurrentDirName" };
		readonly TextBlock iaSettings = new TextBlock { Name = "IASettings", Text = "Image archive settings", Visibility = Visibility.Collapsed };

		public BottomBar()
		{
			Name = "BottomBar";
			// The label is added before dirName because a DockPanel's last child fills the
			// leftover space by default, so the name sits to the left of the right-docked label.
			SetDock(iaSettings, Dock.Right);
			Children.Add(iaSettings);
			Children.Add(dirName);
		}

		public string CurrentDirName { get => dirName.Text; set => dirName.Text = value; }

		/// <summary>
		/// Keeps the directory id in the label's Tag and reveals the label; nothing in this class
		/// hides it again.
		/// </summary>
		public void ShowIASettings(int initialDirId)
		{
			iaSettings.Tag = initialDirId;
			iaSettings.Visibility = Visibility.Visible;
		}
	}

	public class PreviewWindow
	{
		/// <summary>
		/// Assigned by MainControl.SetPreviewFilteredPic; while it is null, FilteredBitmapHandle
		/// returns a zero handle.
		/// </summary>
		internal System.Runtime.InteropServices.ComTypes.IStream Filtered;

		/// <summary>
		/// Copies a COM stream from its start into a new MemoryStream in 64 KiB reads. It stops at
		/// the first read that reports zero bytes and returns the copy rewound to position zero.
		/// </summary>
		internal static MemoryStream Read(System.Runtime.InteropServices.ComTypes.IStream stream)
		{
			var data = new MemoryStream();
			var buffer = new byte[65536];
			// IStream.Read reports its byte count through a pointer, so an int-sized native cell
			// is allocated and read back after each call; the finally block frees it even when a
			// read throws.
			IntPtr count = Marshal.AllocHGlobal(sizeof(int));
			try
			{
				// Seeks to offset 0 from the beginning, so a stream that was read before is still
				// copied whole.
				stream.Seek(0, 0, IntPtr.Zero);
				int n;
				do
				{
					stream.Read(buffer, buffer.Length, count);
					n = Marshal.ReadInt32(count);
					// The last pass writes zero bytes, which adds nothing. Example: a 100000-byte
					// stream gives reads of 65536, then 34464, then 0.
					data.Write(buffer, 0, n);
				}
				while (n > 0);
			}
			finally { Marshal.FreeHGlobal(count); }
			data.Position = 0;
			return data;
		}

		/// <summary>
		/// Decodes the filtered stream with GDI+ and returns a new HBITMAP. Disposing the Bitmap
		/// does not free that handle, so the caller owns it.
		/// </summary>
		public IntPtr FilteredBitmapHandle()
		{
			if (Filtered == null) return IntPtr.Zero;
			using (var data = Read(Filtered))
			using (var bitmap = new Bitmap(data))
				return bitmap.GetHbitmap();
		}
	}

	public class MainControl : UserControl
	{
		readonly TabControl tabs = new TabControl { Name = "Tabs" };
		/// <summary>
		/// Tab names each tab OrgTab, TimeLineTab and so on, and SetElementToolTip and
		/// EnableElement can find these names in the logical tree.
		/// </summary>
		readonly TabItem orgTab = Tab("Org"), timeLineTab = Tab("TimeLine"), metaTab = Tab("Meta"), keywordsTab = Tab("Keywords"), enhanceTab = Tab("Enhance");
		readonly StackPanel toolbar = new StackPanel { Name = "Toolbar", Orientation = Orientation.Horizontal };
		readonly Button undo = new Button { Name = "Undo", Content = "Undo" };
		readonly Button redo = new Button { Name = "Redo", Content = "Redo" };
		readonly TextBlock pageModified = new TextBlock { Name = "PageModified", Text = "*", Visibility = Visibility.Collapsed };
		readonly TextBox search = new TextBox { Name = "SearchBox", MinWidth = 160 };
		readonly ProgressBar processor = new ProgressBar { Name = "ProcessorUsage", Width = 60, Maximum = 100 };
		readonly Border rightBar = new Border { Name = "RightBar", Width = 200 };
		readonly ListBox variables = new ListBox { Name = "VariablesList", Visibility = Visibility.Collapsed };
		readonly Image preview = new Image { Name = "ImagePreview" };
		readonly Border cropDialog = new Border { Name = "CropDialog", Visibility = Visibility.Collapsed };
		readonly StackPanel hint = new StackPanel { Name = "Hint", Visibility = Visibility.Collapsed };
		readonly TextBlock hintHeader = new TextBlock { FontWeight = FontWeights.Bold }, hintText = new TextBlock(), hintHelp = new TextBlock();
		readonly CheckBox hintNeverShow = new CheckBox { Name = "HintNeverShowAgain", Content = "Don't show again" };
		readonly Button hintGo = new Button { Name = "HintGo" };
		readonly StackPanel slideShow = new StackPanel { Name = "SlideShowControls", Orientation = Orientation.Horizontal, Visibility = Visibility.Collapsed };
		/// <summary>
		/// Open auxiliary windows, keyed by role. An entry lives only while its window is open,
		/// because each window's Closed handler removes it.
		/// </summary>
		readonly Dictionary<string, Window> windows = new Dictionary<string, Window>();
		/// <summary>
		/// Values recorded by the setters further down. product and version feed the About and
		/// Welcome titles, and previewedImageId is read back by GetPreviewedImageID.
		/// </summary>
		bool indexerRunning, hasLocalLayout, showLayoutTemplate, keywordOperatorAnd;
		int previewedImageId, previewCallerId, demoYear, demoMonth, demoDay, folderId, filterImageId, nameImageId, sizeX, sizeY, alignH, alignV;
		int detailViewMode, screenLayout, timeLineViewMode, updatedFilterImageId, descriptorsImageId, filteredImageId, filteredCX, filteredCY, loadCX, loadCY;
		string product, version, keys, folderName, filterFile, filterRaw, filter, imageName, page, keywordBaseDir, keywordListTitle, keywordFilter, textEditorXml, sortCriteria, descriptorsFolderName;

		public MainControl()
		{
			foreach (var t in new[] { orgTab, timeLineTab, metaTab, keywordsTab, enhanceTab }) tabs.Items.Add(t);
			enhanceTab.Content = preview;
			rightBar.Child = variables;
			// Docking follows insertion order: the toolbar goes across the top, then the bottom
			// bar and the right bar, and the tabs, added last, fill what remains.
			DockPanel.SetDock(toolbar, Dock.Top);
			DockPanel.SetDock(BottomBarVar, Dock.Bottom);
			DockPanel.SetDock(rightBar, Dock.Right);
			// The outer grid has one cell, so the crop dialog, hint box and slide-show canvas,
			// added after the dock panel, draw over it, with later ones on top.
			Content = Add(new Grid(), Add(new DockPanel(), Add(toolbar, undo, redo, pageModified, search, processor), BottomBarVar, rightBar, tabs),
				cropDialog, Add(hint, hintHeader, hintText, hintHelp, hintNeverShow, hintGo), Add(new Canvas(), slideShow));
			AllowDrop = true;
			// One handler serves all three drag events, so lastDnDArgs holds the arguments of the
			// latest enter, over or drop for the host to inspect.
			DragEventHandler keep = (s, e) => lastDnDArgs = e;
			DragEnter += keep;
			DragOver += keep;
			Drop += keep;
		}

		/// <summary>
		/// Initialised before the constructor body runs, which lets the constructor dock and add
		/// it.
		/// </summary>
		public BottomBar BottomBarVar { get; } = new BottomBar();
		public PreviewWindow wndPreview { get; } = new PreviewWindow();
		public DragEventArgs lastDnDArgs;

		public IntPtr AlbumTree { get; set; }
		public IntPtr ThumbsView { get; set; }
		public IntPtr MetaView { get; set; }
		public IntPtr GeoViewDialogWnd { get; set; }
		public IntPtr TagsView { get; set; }
		public IntPtr FilterWindow { get; set; }
		public IntPtr FilterWindowRight { get; set; }
		public IntPtr TimeLineTree { get; set; }
		public IntPtr FilterView { get; set; }
		public IntPtr WebView { get; set; }
		public IntPtr WebLayoutView { get; set; }
		public IntPtr CollagenView { get; set; }
		public IntPtr FilteredIAView { get; set; }
		public IntPtr ObjectTreeView { get; set; }
		public int ImageRating { get; set; }
		public int CurrentThumbSize { get; set; }
		public string ConnectionString { get; set; }
		public string ImgVarsConnectionString { get; set; }
		public string ImgVarsParsedTableName { get; set; }
		public string DataPath { get; set; }
		public string ImgDBPath { get; set; }
		public string ImgVarsDBPath { get; set; }
		public string InstalledFontNames { get; set; }
		public string MostRecentDirs { get; set; }
		public string MostRecentPages { get; set; }
		public string ProfileWebAddress { get; set; }
		public bool ProfileBrowseLocal { get; set; }
		public bool ProfileBrowseWWW { get; set; }
		public bool PageRolloverMode { get; set; }
		public bool bMouseInMenu { get; set; }
		public bool MenuClosed { get; set; }
		public bool FilterViewVisible { get; set; }
		public bool ImageArciveFlatMode { get; set; }
		public bool TextEditorCopyMode { get; set; }
		public bool InIAFilterMode { get; set; }
		public bool CommandsDisabled { get; set; }
		public bool RoomSwitchDisabled { get; set; }
		public bool ColorPickerMode { get; set; }
		public StudioLineRoom Room { get; set; }
		public int ProcessorUsage { get => (int)processor.Value; set => processor.Value = value; }
		public string ProcessorUsageTooltip { get => processor.ToolTip as string; set => processor.ToolTip = value; }
		/// <summary>
		/// Device pixels per WPF unit along X, taken from the presentation source; it is 1.0 while
		/// the control has no presentation source. Example: at 144 DPI it is 1.5.
		/// </summary>
		public double ScaleFactor => PresentationSource.FromVisual(this)?.CompositionTarget.TransformToDevice.M11 ?? 1.0;
		public bool MouseOverImagePreview => preview.IsMouseOver;
		public string SearchString => search.Text;

		public void ClearSearchString() => search.Clear();
		public void SetFocusToAutoComplete() => search.Focus();
		public void SelectOrgTab() => tabs.SelectedItem = orgTab;
		public void SelectTimeLineTab() => tabs.SelectedItem = timeLineTab;
		public void SelectMetaTab() => tabs.SelectedItem = metaTab;
		public void SelectKeywordsTab() => tabs.SelectedItem = keywordsTab;
		/// <summary>
		/// True selects Enhance. False switches to Org only when Enhance is current and otherwise
		/// leaves the selection alone.
		/// </summary>
		public void SelectEnhanceTab(bool select) => tabs.SelectedItem = select ? enhanceTab : IsEnhanceTabSelected() ? orgTab : tabs.SelectedItem;
		public bool IsEnhanceTabSelected() => tabs.SelectedItem == enhanceTab;
		public void ViewGalleryMode() => SelectOrgTab();

		/// <summary>
		/// Converts WPF units to device pixels. Example: a toolbar of 30 and a bottom bar of 24 at
		/// scale 1.5 give (30 + 24) × 1.5 = 81; without the bottom bar the result is 45.
		/// </summary>
		public int GetToolbarHeight(bool includeBottomBar) =>
			(int)Math.Round((toolbar.ActualHeight + (includeBottomBar ? BottomBarVar.ActualHeight : 0)) * ScaleFactor);

		/// <summary>
		/// Maps a culture name to its IETF tag and sets that as the control's Language, which WPF
		/// uses for formatting. An unknown culture name throws CultureNotFoundException.
		/// </summary>
		public void SetUICulture(string culture) => Language = XmlLanguage.GetLanguage(CultureInfo.GetCultureInfo(culture).IetfLanguageTag);
		public void SetPageModifiedIcon(bool modified) => pageModified.Visibility = modified ? Visibility.Visible : Visibility.Collapsed;
		public void SetUndoTip(string tip) => undo.ToolTip = tip;
		public void SetRedoTip(string tip) => redo.ToolTip = tip;

		/// <summary>
		/// Searches this control's logical tree for an element by Name, such as SearchBox or Undo.
		/// An unknown name, or an element that is not a FrameworkElement, is ignored.
		/// </summary>
		public void SetElementToolTip(string element, string tip)
		{
			if (LogicalTreeHelper.FindLogicalNode(this, element) is FrameworkElement e) e.ToolTip = tip;
		}

		public void EnableElement(string element, bool enable)
		{
			if (LogicalTreeHelper.FindLogicalNode(this, element) is FrameworkElement e) e.IsEnabled = enable;
		}

		public bool IsCropDialogVisible() => cropDialog.Visibility == Visibility.Visible;
		public void ShowCropDialog() => cropDialog.Visibility = Visibility.Visible;
		public void HideCropDialog() => cropDialog.Visibility = Visibility.Collapsed;
		public void ShowHint(bool show) => hint.Visibility = show ? Visibility.Visible : Visibility.Collapsed;

		/// <summary>
		/// A goBtn of zero hides the Go button. Any other value is kept in the button's Tag, and
		/// the button then shows goBtnText.
		/// </summary>
		public void HintInfoText(string header, string text, bool showNeverShowAgain, string help, int goBtn, string goBtnText)
		{
			hintHeader.Text = header;
			hintText.Text = text;
			hintHelp.Text = help;
			hintNeverShow.Visibility = showNeverShowAgain ? Visibility.Visible : Visibility.Collapsed;
			hintGo.Tag = goBtn;
			hintGo.Content = goBtnText;
			hintGo.Visibility = goBtn != 0 ? Visibility.Visible : Visibility.Collapsed;
		}

		public bool IsVariablesListThere() => variables.Visibility == Visibility.Visible;
		public void HideVariables() => variables.Visibility = Visibility.Collapsed;
		public void VariablesModified() => variables.Items.Refresh();
		public bool IsRightBarVisible() => rightBar.Visibility == Visibility.Visible;

		public void ShowSlideShowControls(int x, int y)
		{
			Canvas.SetLeft(slideShow, x);
			Canvas.SetTop(slideShow, y);
			slideShow.Visibility = Visibility.Visible;
		}

		public void CloseSlideShowController() => slideShow.Visibility = Visibility.Collapsed;

		static Panel Add(Panel panel, params UIElement[] children)
		{
			foreach (var child in children) panel.Children.Add(child);
			return panel;
		}

		static TabItem Tab(string name) => new TabItem { Name = name + "Tab", Header = name };

		/// <summary>
		/// Reuses the cached window for a key, so a repeat call only retitles and activates it.
		/// Example: OpenImageViewer(5, 0) then OpenImageViewer(7, 0) leaves one window, titled
		/// Image 7.
		/// </summary>
		void OpenWindow(string key, string title)
		{
			if (!windows.TryGetValue(key, out var w))
			{
				windows[key] = w = new Window { Width = 480, Height = 360 };
				// A closed WPF window cannot be shown again, so removing the key makes the next
				// call build a new window.
				w.Closed += (s, e) => windows.Remove(key);
			}
			w.Title = title;
			w.Show();
			w.Activate();
		}

		public void OpenAboutDialog() => OpenWindow("About", $"{product} {version}");
		public void OpenWelcomeDemoDialog() => OpenWindow("Welcome", product);
		public void CloseWelcomeDialog() { if (windows.TryGetValue("Welcome", out var w)) w.Close(); }
		public void OpenGeoExplorer() => OpenWindow("GeoExplorer", "Geo Explorer");
		public void OpenImageViewer(int imageId, int callerId) => OpenWindow("ImageViewer", $"Image {imageId}");

		public void StudioLineClosing()
		{
			indexerRunning = false;
			// Closes the windows from a copied list, because each Close runs a Closed handler that
			// removes an entry from the dictionary, and that would break an enumeration of the
			// dictionary itself.
			foreach (var w in new List<Window>(windows.Values)) w.Close();
		}

		/// <summary>
		/// Indexing is only a flag here: StartIndexing and RebuildIndex both set it, and only
		/// StudioLineClosing clears it.
		/// </summary>
		public void StartIndexing() => indexerRunning = true;
		public void RebuildIndex() => indexerRunning = true;
		public bool IsIndexerRunning() => indexerRunning;

		public void CheckNewSelection() => CommandManager.InvalidateRequerySuggested();
		public void OnSelectionChanged() => CheckNewSelection();
		public void OnClearDisplay() { preview.Source = null; InvalidateVisual(); }
		public void OnRefreshDisplay() => InvalidateVisual();
		public void RefreshClients() { tabs.InvalidateVisual(); rightBar.InvalidateVisual(); }
		public void RefreshGUI() { InvalidateMeasure(); InvalidateVisual(); }
		public void UpdatePositions() { InvalidateArrange(); UpdateLayout(); }

		/// <summary>
		/// Copies the COM stream and decodes it with OnLoad, so all pixels are read during
		/// creation. An argument that is not an IStream throws InvalidCastException.
		/// </summary>
		public void SetPreviewOrigPic(object stream) =>
			preview.Source = BitmapFrame.Create(PreviewWindow.Read((System.Runtime.InteropServices.ComTypes.IStream)stream), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
		public void SetPreviewOrigPicNotFound() => preview.Source = null;
		public void SetPreviewFilteredPic(object stream) => wndPreview.Filtered = (System.Runtime.InteropServices.ComTypes.IStream)stream;
		public void SetPreviewFilteredSize(int imageId, int cx, int cy, int loadSizeCX, int loadSizeCY) =>
			(filteredImageId, filteredCX, filteredCY, loadCX, loadCY) = (imageId, cx, cy, loadSizeCX, loadSizeCY);
		public void SelectPreviewPic(int imageId, int callerId) => (previewedImageId, previewCallerId) = (imageId, callerId);
		public int GetPreviewedImageID() => previewedImageId;

		/// <summary>
		/// From here on the setters only record values in private fields, except
		/// UpdateTextEditorToolbar, which also sets the public TextEditorCopyMode.
		/// </summary>
		public void SetProduct(string product, string version) => (this.product, this.version) = (product, version);
		public void SetKeys(string keys, int year, int month, int day) => (this.keys, demoYear, demoMonth, demoDay) = (keys, year, month, day);
		public void SetFolderInfo(int dirId, string name) => (folderId, folderName) = (dirId, name);
		public void SetFilterParam(int imageId, string fileName, string raw, string filter) =>
			(filterImageId, filterFile, filterRaw, this.filter) = (imageId, fileName, raw, filter);
		public void SetNameAndSize(int imageId, string name, int x, int y) => (nameImageId, imageName, sizeX, sizeY) = (imageId, name, x, y);
		public void UI_SetCurrentPageInfo(string page, bool hasLocalLayout, bool showLayoutTemplate) =>
			(this.page, this.hasLocalLayout, this.showLayoutTemplate) = (page, hasLocalLayout, showLayoutTemplate);
		public void SetPageAlignment(int h, int v) => (alignH, alignV) = (h, v);
		public void UpdateDetailViewMode(int mode, int layout) => (detailViewMode, screenLayout) = (mode, layout);
		public void UpdateKeywordPane(string baseDir, bool operatorAnd) => (keywordBaseDir, keywordOperatorAnd) = (baseDir, operatorAnd);
		public void UpdateKeywordListTitle(string title) => keywordListTitle = title;
		public void UpdateKeywordFilter(string text) => keywordFilter = text;
		public void UpdateTimeLineViewMode(int mode) => timeLineViewMode = mode;
		public void UpdateTextEditorToolbar(string xml, bool fontPropertyCopyMode) => (textEditorXml, TextEditorCopyMode) = (xml, fontPropertyCopyMode);
		public void SortCriteriaString(string criteria) => sortCriteria = criteria;
		public void UpdateFilter(int imageId) => updatedFilterImageId = imageId;
		public void DescriptorsChangedForImage(int imageId) => descriptorsImageId = imageId;
		public void DescriptorsDlgName(string folderName) => descriptorsFolderName = folderName;
	}
}
