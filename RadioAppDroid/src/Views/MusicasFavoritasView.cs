/*
 * Shows the MusicasFavoritasView layout and moves an underline under whichever of five slots the
 * view model marks as selected. OnCreate sets the layout, keeps the underline view, runs InitView
 * and then subscribes to the view model's PropertyChanged. When a NotaNSelecionada flag becomes
 * true, the handler sets the underline's left margin and width in dp. It then requests layout so
 * the new position is drawn.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using Radio.App.ViewModels;
using Radio.App.Plugins.Analytics;
using Radio.App.Plugins.Store;
using Radio.App.Plugins.Social;

namespace Radio.App.Droid.Views
{
	[Activity(
	Label = "MusicasFavoritasView",
	Theme = "@style/Theme.Default",
	ScreenOrientation = ScreenOrientation.Portrait)]

public class MusicasFavoritasView : BaseView
{
	public MusicasFavoritasView() : base()
	{
            
	}

	/// <summary>
	/// Shadows the base property with a typed view; the cast throws if the base holds any other
	/// view model type.
	/// </summary>
	public new Radio.App.ViewModels.MusicasFavoritasViewModel ViewModel
	{
		get { return (Radio.App.ViewModels.MusicasFavoritasViewModel)base.ViewModel; }
        set { base.ViewModel = value; }
	}

        private LinearLayout RadioUnderlineView { get; set; }

	protected override void OnCreate(Bundle bundle)
	{
		base.OnCreate(bundle);

	   	this.SetContentView(Resource.Layout.MusicasFavoritasView);

                // Looked up after SetContentView, since FindViewById searches the layout just set;
                // it stays null if that layout lacks the id.
                RadioUnderlineView = FindViewById<LinearLayout>(Resource.Id.RadioUnderlineView);

	   	this.InitView();

		// The handler reads RadioUnderlineView, which is already assigned above, so events
		// arriving from here on find it set.
		ViewModel.PropertyChanged += ViewModel_PropertyChanged;
	}

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Branches are tested in order and at most one runs; a selection flag turning false
            // leaves the underline where it is.
            if (Extensions.Equals<MusicasFavoritasViewModel>(e.PropertyName, m => m.Nota1Selecionada))
            {
                if (ViewModel.Nota1Selecionada)
                {
                    var layoutParams = (Android.Views.ViewGroup.MarginLayoutParams)this.RadioUnderlineView.LayoutParameters;
                    // ApplyDimension converts dp to pixels with the screen density, and the int
                    // cast truncates: at density 1.5, 72 dp gives 108 px. The five slots are 0+72,
                    // 72+50, 122+77, 207+50 and 265+50 dp. The first three touch, and the last two
                    // start 8 dp after the previous slot ends, so changing one width means
                    // shifting the later margins.
                    layoutParams.LeftMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 0, this.Resources.DisplayMetrics);
                    layoutParams.Width = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 72, this.Resources.DisplayMetrics);
                }
            }
            else if (Extensions.Equals<MusicasFavoritasViewModel>(e.PropertyName, m => m.Nota2Selecionada))
            {
                if (ViewModel.Nota2Selecionada)
                {
                    var layoutParams = (Android.Views.ViewGroup.MarginLayoutParams)this.RadioUnderlineView.LayoutParameters;
                    layoutParams.LeftMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 72, this.Resources.DisplayMetrics);
                    layoutParams.Width = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 50, this.Resources.DisplayMetrics);
                }
            }
            else if (Extensions.Equals<MusicasFavoritasViewModel>(e.PropertyName, m => m.Nota3Selecionada))
            {
                if (ViewModel.Nota3Selecionada)
                {
                    var layoutParams = (Android.Views.ViewGroup.MarginLayoutParams)this.RadioUnderlineView.LayoutParameters;
                    layoutParams.LeftMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 122, this.Resources.DisplayMetrics);
                    // At density 1.5, 77 dp is 115.5 and truncates to 115 px.
                    layoutParams.Width = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 77, this.Resources.DisplayMetrics);
                }
            }
            else if (Extensions.Equals<MusicasFavoritasViewModel>(e.PropertyName, m => m.Nota4Selecionada))
            {
                if (ViewModel.Nota4Selecionada)
                {
                    var layoutParams = (Android.Views.ViewGroup.MarginLayoutParams)this.RadioUnderlineView.LayoutParameters;
                    layoutParams.LeftMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 207, this.Resources.DisplayMetrics);
                    layoutParams.Width = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 50, this.Resources.DisplayMetrics);
                }
            }
            else if (Extensions.Equals<MusicasFavoritasViewModel>(e.PropertyName, m => m.Nota5Selecionada))
            {
                if (ViewModel.Nota5Selecionada)
                {
                    var layoutParams = (Android.Views.ViewGroup.MarginLayoutParams)this.RadioUnderlineView.LayoutParameters;
                    layoutParams.LeftMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 265, this.Resources.DisplayMetrics);
                    layoutParams.Width = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 50, this.Resources.DisplayMetrics);
                }
            }

            // The layout parameters were changed in place, so the layout has to run again to move
            // the underline.
            this.RadioUnderlineView.RequestLayout();
            }
    }
}
