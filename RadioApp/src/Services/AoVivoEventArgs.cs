/*
 * Event data carrying one NoAr value, set once at construction and read-only afterwards.
 */
using System;
using Radio.App.Model;

namespace Radio.App.Services
{
    public sealed class AoVivoEventArgs : EventArgs
	{
		public AoVivoEventArgs (Model.NoAr noar)
		{
			NoAr = noar;
		}

		public Radio.App.Model.NoAr NoAr { get; private set; }
	}

}
