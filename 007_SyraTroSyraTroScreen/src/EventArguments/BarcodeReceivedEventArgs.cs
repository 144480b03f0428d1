/*
 * Carries a barcode string to handlers of a barcode-received event.
 */
using System;

namespace SyraTro.SyraTroScreen.EventArguments {
	public class BarcodeReceivedEventArgs : EventArgs{
		public BarcodeReceivedEventArgs(string barcode) {
			this.Barcode = barcode;
		}
		public string Barcode {
			get;
			private set;
		}
	}
}
