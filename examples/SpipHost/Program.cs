using System;
using System.Globalization;
using Spip;

namespace SpipHost
{
    /// <summary>
    /// Does the native host's part for Module1's measure-result pane: puts the images given as
    /// arguments into the host's images table, then prints what Module1 computes from it: the
    /// area and volume totals and whether any image is connected, before and after the first
    /// image's row is disconnected.
    /// </summary>
    public static unsafe class Program
    {
        private const string Usage = "usage: SpipHost AREA:VOLUME[:disconnected] ...\n" +
            "  one image row per argument, for example: SpipHost 1.5:0.25 2:0.5:disconnected";

        public static int Main(string[] args)
        {
            var rows = new double[args.Length][];
            var disconnected = new bool[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                string[] parts = args[i].Split(':');
                double area = 0, volume = 0;
                bool valid = (parts.Length == 2 || (parts.Length == 3 && parts[2] == "disconnected"))
                    && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out area)
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out volume);
                if (!valid)
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
                rows[i] = new[] { area, volume };
                disconnected[i] = parts.Length == 3;
            }
            if (rows.Length == 0)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            // Each image is open in the host with its own image and decoration managers.
            var images = Module1.cdw(Module1.GetCollectionDataSetManager());
            CDecorationManager* firstImage = null;
            for (int i = 0; i < rows.Length; i++)
            {
                CDecorationManager* image = Module1.OpenImage((uint)(i + 1), i + 1, 0);
                if (i == 0)
                    firstImage = image;
                int uniqueId = disconnected[i] ? Spip.DataStore.MeasureData.ImagesRow.UniqueID_Disconnected : i + 1;
                images.AddImagesRow(rows[i][0], rows[i][1], uniqueId);
            }

            var pane = (CMeasureResultPaneManager*)Module1.@new(424);
            for (int i = 0; i < 424; i++)
                ((byte*)pane)[i] = 0;

            double totalArea, totalVolume;
            Module1.bdu(pane, &totalArea, &totalVolume);
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "Total area: {0}", totalArea));
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "Total volume: {0}", totalVolume));
            Console.WriteLine("Image connected: " + (Module1.bgu(pane) ? "yes" : "no"));

            Module1.bfx(pane, firstImage);
            Console.WriteLine("After disconnecting the first image, image connected: " + (Module1.bgu(pane) ? "yes" : "no"));
            return 0;
        }
    }
}
