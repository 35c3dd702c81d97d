/*
 * Stand-in for Topaz's SigPlusNET signature pad control (assembly SigPlusNET). No tablet is
 * connected here: TabletConnectQuery answers false and the pad gathers no points.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Topaz
{
    public class SigPlusNET : Control
    {
        private int imageXSize = 1, imageYSize = 1;

        public bool TabletConnectQuery() { return false; }
        public void SetTabletState(int state) { }
        public void ClearTablet() { }
        public int NumberOfTabletPoints() { return 0; }
        public void SetImageXSize(int size) { imageXSize = size; }
        public void SetImageYSize(int size) { imageYSize = size; }
        public void SetJustifyX(int value) { }
        public void SetJustifyY(int value) { }
        public void SetJustifyMode(int mode) { }
        public void SetImagePenWidth(int width) { }
        public void SetImageFileFormat(int format) { }
        public void SetSigCompressionMode(int mode) { }

        /// <summary>The signature drawn so far: a blank image, since no points come in.</summary>
        public Image GetSigImage()
        {
            var image = new Bitmap(imageXSize, imageYSize);
            using (var g = Graphics.FromImage(image)) g.Clear(Color.White);
            return image;
        }
    }
}
