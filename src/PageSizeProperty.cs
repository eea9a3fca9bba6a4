/*
 * Maps a chosen report page size to pixel dimensions at 96 DPI and persists the choice as the enum
 * name under PAGESIZE. Changing CurrentPageSize raises notifications for the width, height and
 * landscape flag derived from it. The constructor selects Letter.
 */
using Cal;
using System;
using System.Collections.Generic;

namespace CalMAN_Workflow
{
	/// <summary>
	/// Page dimensions in inches plus a landscape flag. Each landscape entry swaps the width and
	/// height of its portrait size.
	/// </summary>
	public struct PageSize
	{
		public readonly decimal WidthIN;
		public readonly decimal HeightIN;
		public readonly bool IsLandscape;
		public PageSize(decimal width, decimal height, bool IsLandscape)
		{
			WidthIN = width;
			HeightIN = height;
			this.IsLandscape = IsLandscape;
		}
	}
	public class PageSizeProperty : Controls.PropertiesControlVM
	{
		private const string SaveKey = "PAGESIZE";
		decimal DPI = 96m;
		ReportPageSizes _CurrentPageSize;
		/// <summary>
		/// Only these four sizes have entries. PageWidth, PageHeight and IsLandscape index this
		/// dictionary with CurrentPageSize, so a size without an entry makes those getters throw
		/// KeyNotFoundException.
		/// </summary>
		Dictionary<ReportPageSizes, PageSize> AvailablePages = new Dictionary<ReportPageSizes, PageSize>()
												{{ReportPageSizes.Letter, new PageSize(8.5m, 11m, false)},
												{ReportPageSizes.Letter_Landscape, new PageSize(11m, 8.5m, true)},
												{ReportPageSizes.A4, new PageSize(8.267716535433070866141732279m, 11.692913385826771653543307080m, false)},
												{ReportPageSizes.A4_Landscape, new PageSize(11.692913385826771653543307080m, 8.267716535433070866141732279m, true)}};

		public PageSizeProperty()
		{
			CurrentPageSize= ReportPageSizes.Letter;
		}

		public override void RestoreData(ChildWindowSaved restoreData)
		{
			if (restoreData == null)
				return;
			var foundNode = restoreData.Properties.FindNode(SaveKey);
			if (foundNode != null)
			{
				try
				{
					// An unknown name throws in Enum.Parse and is swallowed, keeping the current
					// size.
					var val = (ReportPageSizes)Enum.Parse(typeof(ReportPageSizes), foundNode.Value);
					CurrentPageSize = val;
				}
				catch { }
			}
		}

		public override void SaveData(ChildWindowSaved saveData)
		{
			if (saveData == null)
				return;
			saveData.Properties.Add(new ChildWindowSavedProperty(SaveKey, CurrentPageSize.ToString()));
		}

		public ReportPageSizes CurrentPageSize
		{
			get { return _CurrentPageSize; }
			set
			{
				if (value != _CurrentPageSize)
				{
					_CurrentPageSize = value;
					OnPropertyChanged(nameof(CurrentPageSize));
					// The derived properties are raised too, because they have no setters of their
					// own to notify.
					OnPropertyChanged(nameof(PageWidth));
					OnPropertyChanged(nameof(PageHeight));
					OnPropertyChanged(nameof(IsLandscape));
				}
			}
		}

		public int PageWidth
		{
			get
			{
				// Inches times DPI, rounded to whole pixels. For example, Letter gives 8.5 × 96 =
				// 816 wide, and PageHeight gives 11 × 96 = 1056.
				return (int)Math.Round(AvailablePages[CurrentPageSize].WidthIN * DPI);
			}
		}

		public int PageHeight
		{
			get
			{
				return (int)Math.Round(AvailablePages[CurrentPageSize].HeightIN * DPI);
			}
		}

		public bool IsLandscape
		{
			get
			{
				return AvailablePages[CurrentPageSize].IsLandscape;
			}
		}
	}
}
