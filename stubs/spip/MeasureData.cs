// Stand-in for the host's DataStore.MeasureData: a typed DataSet with the Images table Module1
// reads (one row per image: its area, its volume and the unique id of its image manager).
using System;
using System.Data;

namespace Spip.DataStore
{
    /// <summary>
    /// Holds one Images table whose rows are created through NewRowFromBuilder as ImagesRow, so the
    /// ImageArea, ImageVolume and ImgUniqueID properties read and write the three columns the
    /// table's constructor adds.
    /// </summary>
    internal class MeasureData : DataSet
    {
        public MeasureData()
        {
            DataSetName = "MeasureData";
            Images = new ImagesDataTable();
            Tables.Add(Images);
        }

        public ImagesDataTable Images { get; }

        internal class ImagesDataTable : TypedTableBase<ImagesRow>
        {
            public ImagesDataTable()
            {
                TableName = "Images";
                Columns.Add("ImageArea", typeof(double));
                Columns.Add("ImageVolume", typeof(double));
                Columns.Add("ImgUniqueID", typeof(int));
            }

            public ImagesRow AddImagesRow(double imageArea, double imageVolume, int imgUniqueID)
            {
                var row = (ImagesRow)NewRow();
                row.ImageArea = imageArea;
                row.ImageVolume = imageVolume;
                row.ImgUniqueID = imgUniqueID;
                Rows.Add(row);
                return row;
            }

            protected override Type GetRowType()
            {
                return typeof(ImagesRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ImagesRow(builder);
            }
        }

        internal class ImagesRow : DataRow
        {
            /// <summary>The unique id of a row whose image is no longer connected.</summary>
            public const int UniqueID_Disconnected = -1;

            internal ImagesRow(DataRowBuilder builder) : base(builder)
            {
            }

            public double ImageArea
            {
                get { return (double)this["ImageArea"]; }
                set { this["ImageArea"] = value; }
            }

            public double ImageVolume
            {
                get { return (double)this["ImageVolume"]; }
                set { this["ImageVolume"] = value; }
            }

            public int ImgUniqueID
            {
                get { return (int)this["ImgUniqueID"]; }
                set { this["ImgUniqueID"] = value; }
            }
        }
    }
}
