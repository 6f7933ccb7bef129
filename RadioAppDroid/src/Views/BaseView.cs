using Android.Views;
using MvvmCross.Droid.Views;
using Radio.App.ViewModels;

namespace Radio.App.Droid.Views
{
	/// <summary>
	/// Base of every screen. The message panel and the progress indicator every layout includes
	/// (PainelMensagem) are bound to the SimpleViewModel's panel properties and commands.
	/// </summary>
	public abstract class BaseView : MvxActivity
	{
		/// <summary>
		/// Called after SetContentView: the screen's back arrow, where it has one, closes it
		/// through the view model, which cancels its pending tasks first.
		/// </summary>
		protected void InitView()
		{
			var voltarButton = FindViewById<View>(Resource.Id.voltarButton);
			if (voltarButton != null)
			{
				voltarButton.Click += (sender, e) => ((SimpleViewModel)ViewModel).Voltar.Execute();
			}
		}
	}
}
