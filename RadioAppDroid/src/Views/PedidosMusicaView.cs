/*
 * Activity for PedidosMusicaView, fixed to portrait. It sets its layout and calls InitView on
 * creation. Whenever the activity restarts after being stopped, it resets PaginaAtual to 0 and
 * calls CarregarMaisPedidos.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using Radio.App.ViewModels;
using Radio.App.Plugins.Analytics;

namespace Radio.App.Droid.Views
{
	[Activity(
	Label = "PedidosMusicaView",
	Theme = "@style/Theme.Default",
	ScreenOrientation = ScreenOrientation.Portrait)]

public class PedidosMusicaView : BaseView
{
	public PedidosMusicaView() : base()
	{
            
	}

	public new Radio.App.ViewModels.PedidosMusicaViewModel ViewModel
	{
		get { return (Radio.App.ViewModels.PedidosMusicaViewModel)base.ViewModel; }
        set { base.ViewModel = value; }
	}

	protected override void OnCreate(Bundle bundle)
	{
		base.OnCreate(bundle);

	   	this.SetContentView(Resource.Layout.PedidosMusicaView);

	   	this.InitView();
	}

        /// <summary>
        /// The override is async void, so an exception from the awaited load is not returned to any
        /// caller and is raised on the UI thread's context instead.
        /// </summary>
        protected async override void OnRestart()
        {
            base.OnRestart();

            // Reset before the load so CarregarMaisPedidos sees page 0 when it runs.
            ViewModel.PaginaAtual = 0;

            await ViewModel.CarregarMaisPedidos();
        }
}
}
