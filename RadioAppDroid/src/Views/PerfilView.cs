/*
 * Once the view is set up, sends OneSignal tags built from the listener's data: a sexo tag from
 * the two sex flags, and a faixa-etaria bracket from the birth date when one is present. OnRestart
 * runs the view model's Start again.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using Radio.App.ViewModels;
using Radio.App.Plugins.Analytics;
using Com.OneSignal;
using System.Collections.Generic;
using global::Android.Support.V4.App;
using Radio.App.Plugins.Social;

namespace Radio.App.Droid.Views
{
  [Activity(
	Label = "PerfilView",
	Theme = "@style/Theme.Default",
	ScreenOrientation = ScreenOrientation.Portrait)]

public class PerfilView : BaseView
{
	public PerfilView() : base()
	{
            
	}

	public new Radio.App.ViewModels.PerfilViewModel ViewModel
	{
		get { return (Radio.App.ViewModels.PerfilViewModel)base.ViewModel; }
        set { base.ViewModel = value; }
	}

	protected override void OnCreate(Bundle bundle)
	{
		base.OnCreate(bundle);

	   	this.SetContentView(Resource.Layout.PerfilView);

	   	this.InitView();

		var tags = new Dictionary<string, string>();

		if (ViewModel.Ouvinte.SexoFeminino)
		{
			tags.Add("sexo", "feminino");
		}
		else if (ViewModel.Ouvinte.SexoMasculino)
		{
			tags.Add("sexo", "masculino");
		}

		if (ViewModel.Ouvinte.DataNascimento.HasValue)
		{
			// Age is the year difference, less one when this year's birthday is still to come (an
			// earlier month, or the same month and an earlier day); a year difference of 26 before
			// the birthday gives 25.
			int idade = DateTime.Now.Date.Year - ViewModel.Ouvinte.DataNascimento.Value.Year;

			if (!(DateTime.Now.Month >= ViewModel.Ouvinte.DataNascimento.Value.Month && (DateTime.Now.Month != ViewModel.Ouvinte.DataNascimento.Value.Month || DateTime.Now.Day >= ViewModel.Ouvinte.DataNascimento.Value.Day)))
			{
				idade--;     
			}

			string faixaEtaria = "";

			// Upper bounds are inclusive: 25 maps to 16-25 and 26 to 26-35, and any age of 15 or
			// less, negative included, maps to 0-15.
			if (idade <= 15)
			{
				faixaEtaria = "0-15";
			}
			else if (idade > 15 && idade <= 25)
			{
				faixaEtaria = "16-25";
			}
			else if (idade > 25 && idade <= 35)
			{
				faixaEtaria = "26-35";
			}
			else if (idade > 35 && idade <= 45)
			{
				faixaEtaria = "36-45";
			}
			else if (idade > 45 && idade <= 55)
			{
				faixaEtaria = "46-55";
			}
			else
			{
				faixaEtaria = "56+";
			}

			tags.Add("faixa-etaria", faixaEtaria);
		}

		// Nothing is sent when neither sex flag is set and no birth date is known.
		if (tags.Count > 0)
		{
			OneSignal.SendTags(tags);
		}
	}

 	protected override void OnRestart()
    	{
        	base.OnRestart();

		ViewModel.Start();
	}
}
}
