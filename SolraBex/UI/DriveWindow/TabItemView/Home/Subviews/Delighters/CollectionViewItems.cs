/*
 * Maps four string identifiers to the collection view item classes that show the home tab's card
 * views. GenerateItem switches on the identifier and builds a new item of the matching class. Each
 * item class returns that same constant from its Identifier override, and the item builds its card
 * view in LoadView.
 */
using System;
using AppKit;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews.Delighters
{
	public static class DelightersCollectionViewItems
	{
		#region Constants
		
		/// <summary>
		/// These constants are both the switch labels in GenerateItem and the values the items
		/// return from Identifier, so changing one value changes both sides together.
		/// </summary>
		public const string StoryCardIdentifier = "StoryCardIdentifier";
		public const string ThisDayCardIdentifier = "ThisDayCardIdentifier";
		public const string ThisDayEmptyCardIdentifier = "ThisDayEmptyCardIdentifier";
		public const string ViewMoreStoriesCardIdentifier = "ViewMoreStoriesCardIdentifier";
		
		#endregion Constants

        #region Static Methods
		
		/// <summary>
		/// The switch matches identifiers by exact, case-sensitive string equality. A null
		/// identifier throws ArgumentNullException, and any string other than the four constants
		/// throws NotImplementedException with the identifier in its message.
		/// </summary>
		public static NSCollectionViewItem GenerateItem(string forIdentifier)
		{
			if (forIdentifier == null) { throw new ArgumentNullException(nameof(forIdentifier)); }
			
			switch(forIdentifier)
			{
				case ThisDayEmptyCardIdentifier:
					return new ThisDayEmptyCardItem() ?? throw new InvalidOperationException();
				case ThisDayCardIdentifier:
					return new ThisDayCardItem() ?? throw new InvalidOperationException();
				case StoryCardIdentifier:
					return new StoryCardItem() ?? throw new InvalidOperationException();
				case ViewMoreStoriesCardIdentifier:
					return new ViewMoreStoriesCardItem() ?? throw new InvalidOperationException();
				default:
					throw new NotImplementedException("Unrecognized Identifier: " + forIdentifier);
			}
		}
		
		#endregion Static Methods
	}
	
	public sealed class ThisDayEmptyCardItem : NSCollectionViewItem
	{
		/// <summary>
		/// The parameterless constructor is the one GenerateItem uses.
		/// </summary>
		public ThisDayEmptyCardItem() {}
		
		/// <summary>
		/// The IntPtr constructor lets the native runtime wrap an existing Objective-C instance of
		/// this item.
		/// </summary>
		public ThisDayEmptyCardItem(IntPtr handle) : base(handle) {}
		
		public override string Identifier => DelightersCollectionViewItems.ThisDayEmptyCardIdentifier;
		
		/// <summary>
		/// If a view is already loaded, the method returns so the current view isn't replaced.
		/// Otherwise it assigns a new card view and calls ViewDidLoad itself, because this override
		/// never calls base.LoadView. The other three items follow the same pattern.
		/// </summary>
		public override void LoadView()
		{
			if(ViewLoaded) { return; }

			View = new ThisDayEmptyCardView();
			
			ViewDidLoad();
		}
	}

	public sealed class ThisDayCardItem : NSCollectionViewItem
	{
		public ThisDayCardItem(){}

		public ThisDayCardItem(IntPtr handle) : base(handle) {}

		public override string Identifier => DelightersCollectionViewItems.ThisDayCardIdentifier;

		public override void LoadView()
		{
			if(ViewLoaded) { return; }

			View = new ThisDayCardView();

			ViewDidLoad();
		}
	}
	
	public sealed class StoryCardItem : NSCollectionViewItem
	{
		public StoryCardItem(){}

		public StoryCardItem(IntPtr handle) : base(handle) {}

		public override string Identifier => DelightersCollectionViewItems.StoryCardIdentifier;

		public override void LoadView()
		{
			if(ViewLoaded) { return; }

			View = new StoryCardView();

			ViewDidLoad();
		}
	}	
	
	public sealed class ViewMoreStoriesCardItem : NSCollectionViewItem
	{
		public ViewMoreStoriesCardItem(){}

		public ViewMoreStoriesCardItem(IntPtr handle) : base(handle) {}

		public override string Identifier => DelightersCollectionViewItems.ViewMoreStoriesCardIdentifier;

		public override void LoadView()
		{
			if(ViewLoaded) { return; }

			View = new ViewMoreStoriesCardView();

			ViewDidLoad();
		}
	}
}
