/*
 * Lets the user pick a photo, sends it to Amazon Rekognition face detection and shows the photo
 * with each face outlined, numbered and dotted at its landmarks, plus two text summaries. The
 * button handler runs Visage on the UI thread. Visage first calls GetImageFromFile, which opens
 * the file dialog and fills the stream and path fields. It then calls imageAffiche, which reads
 * that stream's EXIF orientation and loads an upright bitmap from path. Then it calls DetectFaces
 * and draws its results over the bitmap. The results go into the strResultat and strPolice fields,
 * which the handler copies to the text boxes.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.IO;
using Amazon.Rekognition;
using Amazon.Runtime;
using Amazon.Rekognition.Model;
using System.Globalization;
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Reko
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Holds the unrotated bitmap loaded from path by imageAffiche; Visage declares a local of
        /// the same name that receives the rotated result instead.
        /// </summary>
        private BitmapSource imageSource;
        /// <summary>
        /// One sentence line per detected face, rebuilt by Visage once the image has loaded.
        /// </summary>
        private string strPolice;

        /// <summary>
        /// Region and credentials are passed to the new Rekognition client that each Visage call
        /// creates.
        /// </summary>
        private Amazon.RegionEndpoint AWSreg = Amazon.RegionEndpoint.EUWest1;
        private BasicAWSCredentials AWSCred = new BasicAWSCredentials("YOUR_AWS_ACCESS_KEY_ID", "YOUR_AWS_SECRET_ACCESS_KEY");
        /// <summary>
        /// The file stream of the current photo, read once for the request bytes and again by
        /// imageAffiche for metadata.
        /// </summary>
        private Stream stream = null;
        /// <summary>
        /// Chosen file name, set by GetImageFromFile and used by imageAffiche to load the displayed
        /// pixels.
        /// </summary>
        private string path = "";
        private string strResultat = "";
        /// <summary>
        /// Clockwise rotation in degrees (0, 90, 180 or 270) derived from EXIF by imageAffiche,
        /// then reported in the result text.
        /// </summary>
        private int orientationjpg = 0;

        public const int OrientationId = 0x0112;    // 274
        /// <summary>
        /// Values follow the EXIF orientation codes 1 to 8; only BottomRight, RightTop and
        /// LeftBottom lead to a rotation below, and mirrored codes are shown as is.
        /// </summary>
        public enum ExifOrientations { Unknown = 0, TopLeft = 1, TopRight = 2, BottomRight = 3, BottomLeft = 4, LeftTop = 5, RightTop = 6, RightBottom = 7, LeftBottom = 8 }

        public MainWindow()
        {
            InitializeComponent();
        }

        private void BtnRekoS3_Click(object sender, RoutedEventArgs e)
        {
            // DetectFaces is called synchronously inside Visage, so the window is blocked until it
            // returns and the wait cursor signals that.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            Visage();
            // When Visage returns early, the fields still hold the previous photo's text, which is
            // shown again.
            txtResultat.Text = strResultat;
            txtPolice.Text = strPolice;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        public BitmapSource imageAffiche(Stream stream)
        {
            // Reset first, so a photo without orientation metadata is not rotated by the previous
            // photo's value.
            orientationjpg = 0;
            // The frame is used only to read metadata, so no pixels are cached here; the pixels
            // come from path further down.
            BitmapFrame image = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
            BitmapMetadata meta = image.Metadata as BitmapMetadata;
            if (meta != null)
            {
                if (meta.ContainsQuery("System.Photo.Orientation"))
                {
                    object o = meta.GetQuery("System.Photo.Orientation");
                    if (o != null)
                    {
                        // The orientation query yields a boxed ushort, which must be unboxed as
                        // ushort before the enum cast; any other type throws, and Visage catches
                        // that.
                        switch ((ExifOrientations)(ushort)o)
                        {
                            case ExifOrientations.RightTop:
                                orientationjpg = 90;
                                break;
                            case ExifOrientations.BottomRight:
                                orientationjpg = 180;
                                break;
                            case ExifOrientations.LeftBottom:
                                orientationjpg = 270;
                                break;
                        }
                    }
                }
            }
            // Loads the pixels by file name rather than from the stream, so the stream position is
            // left as it was after the metadata read.
            imageSource = new BitmapImage(new Uri(path));

            
            // A 90 or 270 degree turn swaps the dimensions, so a 4000×3000 photo comes back as
            // 3000×4000.
            if (orientationjpg != 0)
            {
                TransformedBitmap rotation = new TransformedBitmap();
                rotation.BeginInit();
                rotation.Source = imageSource;
                RotateTransform rotateTransform = new RotateTransform(orientationjpg);
                rotation.Transform = rotateTransform;
                rotation.EndInit();
                return rotation;
            }
            else  { return imageSource; }
        }

        public Amazon.Rekognition.Model.Image GetImageFromFile()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = "C:\\Users\\user01\\Desktop\\Namibie";
            openFileDialog.ShowDialog();
            path = openFileDialog.FileName;

            // Returns null after showing the exception text, and Visage treats that as a reason to
            // stop.
            Amazon.Rekognition.Model.Image image = new Amazon.Rekognition.Model.Image();
            try
            {
                // Closes the previous photo's stream before replacing it, since the field keeps
                // only one.
                if (stream != null) stream.Close();
                stream = openFileDialog.OpenFile();
                // The whole file is copied into memory for the request, and the file stream is
                // kept open for reading the metadata until the next photo is opened.
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, (int)stream.Length);
                image.Bytes = new MemoryStream(data);
                // Rewinds the stream so imageAffiche reads the image header from the start.
                stream.Position = 0;
                return image;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return null;
            }
        }

        
        public void Visage()
        {
            AmazonRekognitionClient rekognitionClient = new AmazonRekognitionClient(AWSCred, AWSreg);
            // récupérer l'image sur le PC
            //Get the image from the local file
            DetectFacesRequest detectFacesRequest = new DetectFacesRequest()
            {
                Image = GetImageFromFile(),
                Attributes = new List<string>() { "ALL" }
            };
            // Stop here when the file could not be read; no request is sent and the text boxes
            // keep their old content.
            if (detectFacesRequest.Image == null)
            {
                return;
            }
            // Shadows the imageSource field; from here on the name means the possibly rotated
            // bitmap.
            BitmapSource imageSource;
            try
            {
                imageSource = imageAffiche(stream);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            strPolice = "";

            DrawingVisual drawingVisual = new DrawingVisual();
            RenderTargetBitmap rtbitmap;
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                // Draws at pixel size so that one drawing unit equals one pixel in the 96 dpi
                // render target created at the end.
                dc.DrawImage(imageSource, new Rect(0, 0, imageSource.PixelWidth, imageSource.PixelHeight));
                try
                {
                    // récupération des infos sur l'image
                    int i = 0;
                    DetectFacesResponse detectFacesResponse = rekognitionClient.DetectFaces(detectFacesRequest);
                    // The text is rebuilt only once DetectFaces has returned, so a failed call
                    // leaves the previous strResultat text.
                    strResultat = string.Format("Correction orientation native : {0} degré(s)\n", orientationjpg);
                    if (detectFacesResponse.OrientationCorrection != null)
                    {
                        strResultat = strResultat + "Correction orientation Rekognition : " + detectFacesResponse.OrientationCorrection.ToString() + " degré(s)\n";
                    }
                    else
                    {
                        strResultat = strResultat + "Correction orientation Rekognition : 0 degré\n";
                    }
                    // Always true here, since the request was built with "ALL", which makes
                    // Rekognition return the gender, age, beard and emotion fields read below.
                    if (detectFacesRequest.Attributes.Contains("ALL"))
                    {
                        foreach (FaceDetail face in detectFacesResponse.FaceDetails)         // Permettrait de relever plusieurs visages dans l'image
                        {
                            i++;
                            strPolice += string.Format("{0} - L'individu est ", i);
                            // Any gender value other than Male takes the "femme" wording.
                            if (face.Gender.Value == GenderType.Male)
                            {
                                strPolice += "un homme, entre ";
                            }
                            else
                            {
                                strPolice += "une femme, entre ";
                            }
                            strResultat = strResultat + string.Format("{0} - Age entre {1} et {2}\n", i, face.AgeRange.Low.ToString(), face.AgeRange.High.ToString());
                            strPolice = strPolice + face.AgeRange.Low.ToString() + " et " + face.AgeRange.High.ToString() + " ans. ";
                            if (face.Beard.Value)
                            {
                                strResultat = strResultat + string.Format("Barbe présente à {0}%\n", face.Beard.Confidence);
                                strPolice = strPolice + "Il porte la barbe. ";
                            }
                            strResultat = strResultat + "Émotion(s) :";
                            foreach (Emotion emotions in face.Emotions)
                            {
                                // Lists only emotions above 40% confidence; with CALM at 85 and
                                // SAD at 12, the line reads "Émotion(s) : CALM".
                                if (emotions.Confidence > 40)
                                {
                                    strResultat = strResultat + string.Format(" {0},", emotions.Type);
                                }
                            }
                            // Removes the comma after the last listed emotion; when none passed
                            // the threshold, the line ends at the colon.
                            strResultat = strResultat.TrimEnd(new char[] { ',' });
                            strResultat = strResultat + "\n";
                            if (face.Eyeglasses.Value)
                            {
                                strResultat = strResultat + string.Format("Lunettes à {0}%\n", face.Eyeglasses.Confidence);
                                strPolice = strPolice + "Il a des lunettes. ";
                            }
                            if (face.EyesOpen.Value)
                            {
                                strResultat = strResultat + string.Format("Yeux ouverts à {0}%\n", face.EyesOpen.Confidence);
                            }
                            else
                            {
                                strResultat = strResultat + string.Format("Yeux fermés à {0}%\n", face.EyesOpen.Confidence);
                            }
                            strResultat = strResultat + string.Format("{0} à {1}%\n", face.Gender.Value, face.Gender.Confidence);
                            if (face.MouthOpen.Value)
                            {
                                strResultat = strResultat + string.Format("Bouche ouverte à {0}%\n", face.MouthOpen.Confidence);
                            }
                            else
                            {
                                strResultat = strResultat + string.Format("Bouche fermée à {0}%\n", face.MouthOpen.Confidence);
                            }
                            if (face.Mustache.Value)
                            {
                                strResultat = strResultat + string.Format("Moustache à {0}%\n", face.Mustache.Confidence);
                                strPolice = strPolice + "Il a une moustache.";
                            }
                            if (face.Smile.Value)
                            {
                                strResultat = strResultat + string.Format("Sourire à {0}%\n", face.Smile.Confidence);
                            }
                            if (face.Sunglasses.Value)
                            {
                                strResultat = strResultat + string.Format("Lunettes de soleil à {0}%\n", face.Sunglasses.Confidence);
                            }
                            foreach (Landmark landmarks in face.Landmarks)
                            {
                                // Landmark coordinates are fractions of the image size, so X 0.5
                                // on an 800-pixel-wide image puts the 2×2 dot at x 400.
                                dc.DrawRectangle(Brushes.Lime, null, new Rect(landmarks.X * imageSource.PixelWidth, landmarks.Y * imageSource.PixelHeight, 2, 2));
                            }
                            // The bounding box is scaled the same way: Left 0.25 and Width 0.1 on
                            // an 800-pixel width give a box from x 200 that is 80 pixels wide.
                            dc.DrawRectangle(null, new Pen(Brushes.Cyan, 2), new Rect(face.BoundingBox.Left * imageSource.PixelWidth, face.BoundingBox.Top * imageSource.PixelHeight,
                                                                                      face.BoundingBox.Width * imageSource.PixelWidth, face.BoundingBox.Height * imageSource.PixelHeight));
                            // Writes the face number at the box's top-left corner, matching the
                            // number in both text summaries.
                            dc.DrawText(new FormattedText(i.ToString(), CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, new Typeface(new FontFamily("Verdana"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal, new FontFamily("Calibri")), 48, Brushes.Cyan), new System.Windows.Point(face.BoundingBox.Left * imageSource.PixelWidth, face.BoundingBox.Top * imageSource.PixelHeight));
                            strResultat = strResultat + "Indice de confiance : " + face.Confidence.ToString() + "%\n";
                            strPolice = strPolice + "\n";
                        }
                    }
                    // The face count is known only after the loop, so it is put in front of the
                    // text built so far.
                    strResultat = string.Format("{0} visage(s) détecté(s).\n", i) + strResultat;
                }

                catch (Exception ex)
                {
                    // After an error, the photo and any overlays drawn before it are still
                    // rendered below.
                    MessageBox.Show(ex.Message);
                }
            }
            // Same pixel size as the drawn image at 96 dpi, so the overlays line up with the photo
            // pixel for pixel.
            rtbitmap = new
            RenderTargetBitmap(imageSource.PixelWidth, imageSource.PixelHeight, 96, 96, PixelFormats.Pbgra32);
            rtbitmap.Render(drawingVisual);
            imgAnalyse.Source = rtbitmap;
        }

    }
}
