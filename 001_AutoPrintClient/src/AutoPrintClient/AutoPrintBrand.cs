/*
 * Reads the AutoPrintBrand app setting once, on the class's first use, and exposes the chosen
 * brand plus colours for the UI. Each colour getter starts from the system control colour and
 * replaces it only for the eEvteBex brand, so Zennerel keeps the default system colours.
 */
using System;
using System.Drawing;
using System.Configuration;


namespace Zennerel.AutoPrint.Client
{
    public enum AutoPrintBrandEnum
    {
        eEvteBex = 0,
        Zennerel = 1
    }

    public class AutoPrintBrand
    {
        /// <summary>
        /// Assigned only in the static constructor, so the brand stays fixed for the life of the
        /// process.
        /// </summary>
        private static AutoPrintBrandEnum brand;

        static AutoPrintBrand()
        {
            // The value is upper-cased and trimmed, so " eevtebex " matches as "EEVTEBEX"; a
            // missing key becomes an empty string.
            String brandSetting = ConfigurationManager.AppSettings["AutoPrintBrand"] != null ? ConfigurationManager.AppSettings["AutoPrintBrand"].ToUpper().Trim() : "";

            switch (brandSetting)
            {
                case "EEVTEBEX":

                    brand = AutoPrintBrandEnum.eEvteBex;
                    break;

                // Any unrecognised or empty setting selects Zennerel.
                default:

                    brand = AutoPrintBrandEnum.Zennerel;
                    break;

            }

        }
		
		public static AutoPrintBrandEnum Brand { get { return brand; } }


		public static Color BackColor { get
		{
			Color color = System.Drawing.SystemColors.Control;

			switch (brand)
				{
					case AutoPrintBrandEnum.eEvteBex:

						color = Color.FromArgb(221, 221, 247);

						break;

				}

			return color;
		}}

		public static Color PanelColor { get
		{
			Color color = System.Drawing.SystemColors.Control;

			switch (brand)
			{
				case AutoPrintBrandEnum.eEvteBex :

					color =  Color.White;

					break; 

			}

			return color;
		
		}}

		public static Color ButtonEnabledColor { get
		{
			Color color = System.Drawing.SystemColors.Control;
			
			switch (brand)
			{
				case AutoPrintBrandEnum.eEvteBex :

					color =  Color.FromArgb(221, 221, 247);
 

					break;

			}

			return color;

		}}

		/// <summary>
		/// For eEvteBex this is a lighter tint than the enabled colour: every component is higher,
		/// (241, 241, 252) against (221, 221, 247).
		/// </summary>
		public static Color ButtonDiabledColor { get
		{
			
			Color color = System.Drawing.SystemColors.Control;

			switch (brand)
			{
				case AutoPrintBrandEnum.eEvteBex:

					color = Color.FromArgb(241, 241, 252);

					break;

			}

			return color;

		}}
		
		
	}
}
