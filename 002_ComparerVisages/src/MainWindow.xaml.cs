/*
 * Lets the user pick a source photo and a target photo, shows both in the window and sends them to
 * Amazon Rekognition CompareFaces to frame matching faces. Each pick runs GetImageFromFile, which
 * stores the path, keeps the opened file stream and returns the bytes wrapped for Rekognition.
 * imageAffiche then builds the displayed bitmap, rotated by the JPEG orientation tag. The buttons
 * are enabled in turn so the order is source, then target, then comparison. ComparerVisages reads
 * the two shared Rekognition images, draws boxes on the displayed bitmaps through AfficheCadre and
 * writes the similarity text, while a background worker moves the progress bar.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Amazon;
using Amazon.Runtime;
using Amazon.Rekognition;
using Amazon.Rekognition.Model;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading;


namespace ComparerVisages
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Region and credentials are used by the client that ComparerVisages builds on each
        /// comparison.
        /// </summary>
        RegionEndpoint AWSreg = RegionEndpoint.EUWest1;
        BasicAWSCredentials AWSCred = new BasicAWSCredentials("YOUR_AWS_ACCESS_KEY_ID", "YOUR_AWS_SECRET_ACCESS_KEY"); /**<  Clés d'identification.*/
        /// <summary>
        /// Last stream opened by GetImageFromFile, handed on to streamSource or streamCible
        /// depending on the side.
        /// </summary>
        Stream stream = null; /**<  Flux. */
        Stream streamSource = null; /**<  Flux de l'image source. */
        Stream streamCible = null; /**<  Flux de l'image cible. */
        BitmapSource imageSource; /**<  Variable qui récupère l'image source sous format spécifique. */
        Amazon.Rekognition.Model.Image imageSourceReko = null; /**< Variable pour faire passer l'image source vers rekognition. */
        Amazon.Rekognition.Model.Image imageCibleReko = null; /**< Variable pour faire passer l'image cible vers rekognition. */
        private string pathsource = ""; /**< Chemin d'accès à l'image source.*/
        private string pathcible = ""; /**< Chemin d'accès à l'image cible.*/
        /// <summary>
        /// Rotation in degrees, rewritten by imageAffiche on each call; 0 means the image is shown
        /// as stored.
        /// </summary>
        private int orientationjpg = 0; /**< Valeur d'orientation de l'image. */
        private BackgroundWorker backgroundWorker1 = new BackgroundWorker(); /**< Variable du background1. */
        private BackgroundWorker backgroundWorker2 = new BackgroundWorker(); /**< Variable du background2. */

        public MainWindow()
        {
            InitializeComponent();
            // Without this flag ReportProgress throws InvalidOperationException, so the progress
            // bar depends on it.
            backgroundWorker1.WorkerReportsProgress = true;
            backgroundWorker1.DoWork += backgroundWorker1_DoWork;
            backgroundWorker1.ProgressChanged += backgroundWorker1_ProgressChanged;
        }
        /// <summary>
        /// Fonction d'affichage de source et de la cible.
        /// </summary>
        /// <param name="stream">Variable de flux.</param>
        /// <param name="source">Booléen pour savoir si c'est la source ou la cible.</param>
        public BitmapSource imageAffiche(Stream stream, bool source)
        {
            // Reset so a previous image's rotation never carries over when this image has no tag
            // or an unlisted value.
            orientationjpg = 0;

            // The decoder reads from the current position, so the stream is rewound first.
            stream.Position = 0;

            // This decoder is used only to read the metadata; the pixels shown come from the file
            // path further down.
            var decoder = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
            var bitmapMetadata = decoder.Metadata as BitmapMetadata;

            if (bitmapMetadata != null)
            {
                if (bitmapMetadata.ContainsQuery("System.Photo.Orientation"))
                {
                    object o = bitmapMetadata.GetQuery("System.Photo.Orientation");

                    if (o != null)
                    {
                        // EXIF orientation codes map to clockwise rotations: 6 gives 90, 3 gives
                        // 180, 8 gives 270. Any other code, mirrored ones included, leaves 0. For
                        // example, a portrait photo stored sideways with tag 6 is turned 90
                        // degrees to stand upright.
                        switch ((ushort)o)
                        {
                            case 6:
                                orientationjpg = 90;
                                break;
                            case 3:
                                orientationjpg = 180;
                                break;
                            case 8:
                                orientationjpg = 270;
                                break;
                        }
                    }
                }
            }

            String path = "";
            if (source == true)
            {
                path = pathsource;
            }
            else path = pathcible;
            
            // The bitmap is loaded from the path stored by GetImageFromFile, so that path must be
            // set for the same side before this call.
            imageSource = new BitmapImage(new Uri(path));
            if (orientationjpg != 0)
            {
                // For 90 and 270 the transformed bitmap has width and height swapped, and
                // AfficheCadre later scales boxes by the rotated size.
                TransformedBitmap tb = new TransformedBitmap();
                tb.BeginInit();
                tb.Source = imageSource;
                RotateTransform transform = new RotateTransform(orientationjpg);
                tb.Transform = transform;
                tb.EndInit();

                return tb;
            }

            else
            {
                return imageSource;
            }
        }
        /// <summary>
        /// Fonction de récupération d'image.
        /// </summary>
        /// <param name="source">Booléen pour savoir si c'est la source ou la cible.</param>
        public Amazon.Rekognition.Model.Image GetImageFromFile(bool source)
        {
            /*Bloc d'import d'image*/
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.InitialDirectory = @"C:\Users\utilisateur\Desktop\Images";
            openFileDialog.ShowDialog();

            
            // The chosen path is stored before the file is opened, so it is replaced even when the
            // opening below fails.
            if (source == true)
            {
                pathsource = openFileDialog.FileName;
            }
            else
            {
                pathcible = openFileDialog.FileName;
            }

            Amazon.Rekognition.Model.Image image = new Amazon.Rekognition.Model.Image();

            try
            {
                stream = openFileDialog.OpenFile();
                // The whole file is read into a byte array, and Rekognition gets its own
                // MemoryStream over those bytes. The file stream is rewound and kept so
                // imageAffiche can read its metadata.
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, (int)stream.Length);
                image.Bytes = new MemoryStream(bytes);
                stream.Position = 0;
                if (source == true)
                {
                    // The previous stream of the same side is closed before being replaced, so one
                    // file stream per side stays open.
                    if (streamSource != null) streamSource.Close();
                    streamSource = stream;
                }
                else
                {
                    if (streamCible != null) streamCible.Close();
                    streamCible = stream;
                }
                return image;
            }
            catch (Exception ex)
            {
                // On any failure the full exception text is shown and null is returned; the button
                // handlers stop on null.
                MessageBox.Show(ex.ToString());
                return null;
            }
        }
        /// <summary>
        /// Fonction de comparaison de visages.
        /// </summary>
        public void ComparerVisages()
        {
            BoundingBox pos;
            /*Début du traitement Amazon Rekognition*/
            AmazonRekognitionClient rekoClient = new AmazonRekognitionClient(AWSCred, AWSreg);


            // The threshold of 75 limits the matches Rekognition returns, and the loop below keeps
            // only those above 90.
            CompareFacesRequest compareFacesRequest = new CompareFacesRequest()
            {
                SourceImage = imageSourceReko,
                TargetImage = imageCibleReko,
                SimilarityThreshold = 75F
            };

            CompareFacesResponse compareFacesResult;
            try
            {
                // The call is synchronous and runs on the calling thread; on failure the message
                // is shown and nothing is drawn.
                compareFacesResult = rekoClient.CompareFaces(compareFacesRequest);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }

            
            //Affichage du cadre
            ComparedSourceImageFace faceDetail = compareFacesResult.SourceImageFace;

            // Rekognition gives box values as ratios of image width and height, and AfficheCadre
            // scales them to pixels.
            pos = faceDetail.BoundingBox;
            AfficheCadre(streamSource, true, pos.Left, pos.Top, pos.Width, pos.Height);


            List<CompareFacesMatch> matches = compareFacesResult.FaceMatches;
            // Each match above 90 draws a box on the target and overwrites the text, so boxes add
            // up and the text shows the last such match. For example, matches of 95 and 92 give
            // two boxes and "Similarité = 92%".
            foreach (CompareFacesMatch match in matches)
            {
                if (match.Similarity > 90)
                {
                    pos = match.Face.BoundingBox;
                    AfficheCadre(streamCible, false, pos.Left, pos.Top, pos.Width, pos.Height);
                    txtSimilarite.Text = string.Format("Similarité = {0}%", match.Similarity);
                }
            }
            // btnReko_Click cleared the text, so an empty text here means no match went above 90.
            if (txtSimilarite.Text == "")
            {
                txtSimilarite.Text = "Aucune similarité trouvée";
            }
        }
        /// <summary>
        /// Fonction d'affichage du cadre.
        /// </summary>
        /// <param name="stream">Variable de flux.</param>
        /// <param name="source">Booléen pour savoir si c'est la source ou la cible.</param>
        /// <param name="x">Position x du cadre.</param>
        /// <param name="y">Position y du cadre.</param>
        /// <param name="w">Largeur du cadre.</param>
        /// <param name="h">Hauteur du cadre.</param>
        public void AfficheCadre(Stream stream, bool source, float x, float y, float w, float h)
        {
            stream.Position = 0;
            BitmapSource image;
            if (source == true)
            {
                // Takes the bitmap currently displayed, so frames drawn earlier stay and the new
                // one is added on top.
                image = (BitmapSource)imgSource.Source;
            }
            else image = (BitmapSource)imgCible.Source;

            // Example: Left 0.25, Top 0.1 and Width 0.5 on an 800×600 image give a rectangle at x
            // 200 and y 60 that is 400 wide.
            DrawingVisual drawingVisual = new DrawingVisual();

            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                /*Dessiner l'image*/
                drawingContext.DrawImage(image, new Rect(0.0, 0.0, image.PixelWidth, image.PixelHeight));

                /*Dessiner le rectangle*/
                drawingContext.DrawRectangle(null, new Pen(Brushes.Cyan, 2), new Rect(x * image.PixelWidth, y * image.PixelHeight, w * image.PixelWidth, h * image.PixelHeight));

            }

            //Dessiner le bitmap
            RenderTargetBitmap renderMap = new RenderTargetBitmap(image.PixelWidth, image.PixelHeight, 96, 96, PixelFormats.Pbgra32);
            // Rendering at 96 DPI makes one drawing unit equal one pixel, so the pixel-based
            // rectangle lines up with the image.
            renderMap.Render(drawingVisual);
            //Ajout du nouveau bitmap à l'imageSource
            if (source == true)
            {
                imgSource.Source = renderMap;
            }
            else imgCible.Source = renderMap;
        }

        private void BtnSource_Click(object sender, RoutedEventArgs e)
        {            
            //Gestion des icones
            imageSourceReko = GetImageFromFile(true);
            // On null the file could not be used, and the buttons keep their state.
            if (imageSourceReko == null) return;
            try
            {
                imgSource.Source = imageAffiche(streamSource, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            // Disabling source and enabling target forces the target to be chosen next.
            btnSource.IsEnabled = false;
            btnCible.IsEnabled = true;
        }

        private void BtnCible_Click(object sender, RoutedEventArgs e)
        {
            //Gestion des icones
            imageCibleReko = GetImageFromFile(false);
            if (imageCibleReko == null) return;
            try
            {
                imgCible.Source = imageAffiche(streamCible, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            btnCible.IsEnabled = false;
            // Comparison becomes available only once both Rekognition images are loaded.
            btnReko.IsEnabled = true;
        }

        private void btnReko_Click(object sender, RoutedEventArgs e)
        {
            txtSimilarite.Text = "";
            // RunWorkerAsync throws when the worker is still running, hence the IsBusy check.
            if (!backgroundWorker1.IsBusy) backgroundWorker1.RunWorkerAsync();
            ComparerVisages();
            btnReko.IsEnabled = false;
            // Re-enabling only the source starts a new round; target and comparison stay disabled
            // until a new source is chosen.
            btnSource.IsEnabled = true;
        }
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // The bar advances in 100 steps of 100 ms, about 10 seconds, on a fixed timer that
            // does not follow the Rekognition call.
            for (int i = 1; i <= 100; i++)
            {
                Thread.Sleep(100);
                // Report the progress percentage of the loop.
                backgroundWorker1.ReportProgress(i);
            }
        }
        private void backgroundWorker2_DoWork(object sender, DoWorkEventArgs e)
        {
            ComparerVisages();
        }
        //Gestion de la loading bar
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Display the progress percentage.
            prbComparaison.Value = e.ProgressPercentage;
        }
    }
}
