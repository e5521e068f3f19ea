/*
 * Event data carrying one scanned barcode string, fixed at construction and exposed read-only.
 */
using System;

namespace AlleRel.Views.Eargs
{
	public class EargsBarcodeScanned: EventArgs
	{
		private String scannedBarcode;

		public EargsBarcodeScanned(String barcode)
		{
			scannedBarcode = barcode;
		}

		public System.String ScannedBarcode
		{
			get
			{
				return scannedBarcode;
			}
		}

	}
}
