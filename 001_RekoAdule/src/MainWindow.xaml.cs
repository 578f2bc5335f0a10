using Amazon;
using System;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Controls;
using Amazon.Runtime;
using Amazon.Rekognition;
using Amazon.Rekognition.Model;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Image = Amazon.Rekognition.Model.Image;
using Application = System.Windows.Application;

namespace RekoAdule
{
    public partial class MainWindow : Window
    {
        RegionEndpoint AWSreg = RegionEndpoint.EUWest1;
        BasicAWSCredentials AWSCred = new BasicAWSCredentials("YOUR_AWS_ACCESS_KEY_ID", "YOUR_AWS_SECRET_ACCESS_KEY");
        BitmapSource imageSource;       // Permet l’affichage de l’image à partir du flux
        private Stream stream = null;    // Contient le flux en bytes de l’image pour Rekognition
        private string path = "";        // Contient le chemin complet du fichier à traiter
        string strResultat = "";        // Contient la réponse à la requête AWS
        int orientationjpg = 0;         // Permet de mettre l’image en mode portrait si besoin, sinon mode paysage.

        public MainWindow()
        {
            InitializeComponent();
        }   // MainWindow

        private void BtnImage_Click(object sender, RoutedEventArgs e)
        {
            Adulte();                   // Méthode appelée pour la détection
            // Adulte clears strResultat first, so an early return leaves the text box empty
            // instead of showing the previous photo's result.
            txtResultat.Text = strResultat;
        }   // btnImage

        public BitmapSource imageAffiche(Stream stream)
        {
            // Reset here so a rotation read from a previous photo is never applied to one without
            // orientation data.
            orientationjpg = 0;         // Initialisation de la variable avant toute chose
            //-- Détection de l’orientation de l’image --//
            BitmapFrame temp = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
            // Metadata is null or not BitmapMetadata for formats without it; the image is then
            // shown unrotated.
            BitmapMetadata metadata = temp.Metadata as BitmapMetadata;
            if (metadata != null && metadata.ContainsQuery("System.Photo.Orientation"))
            {
                object o = metadata.GetQuery("System.Photo.Orientation");
                if (o != null)
                {
                    // The metadata value is unboxed as ushort, and any other orientation value
                    // leaves the image as stored.
                    switch ((ushort)o)
                    {
                        case 6: orientationjpg = 90; break;     // rotated 90° CW
                        case 3: orientationjpg = 180; break;     // rotated 180°
                        case 8: orientationjpg = 270; break;     // rotated 90° CCW
                        default: break;
                    }
                }
            }

            //-- Création de l’image pour affichage --//
            imageSource = new BitmapImage(new System.Uri(path));
            //-- Détection et affichage en mode portrait --//
            if (orientationjpg != 0)
            {
                // Source and Transform only take effect when set between BeginInit and EndInit.
                // The angle is clockwise in degrees, for example 90 for orientation 6.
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
                //-- Affichage en mode paysage --//
                return imageSource;
            }
        }   // imageAffiche

        public Image GetImageFromFile()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.InitialDirectory = @"C:\Users\user01\Desktop\Namibie";
            dlg.ShowDialog();
            path = dlg.FileName;

            // On convertit le flux en bytes pour la détection.
            var reko = new Image();
            try
            {
                // This runs after the dialog closes, so the opened file is the one whose path was
                // just saved for the display step; the previous photo's file is closed first.
                if (stream != null) stream.Close();
                stream = dlg.OpenFile();
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, (int)stream.Length);

                // The request gets its own copy of the bytes, so the file stream stays free for
                // reading the orientation.
                reko.Bytes = new MemoryStream(bytes);
                // Rewound so imageAffiche reads the metadata from the start of the file instead of
                // its end.
                stream.Position = 0;
                return reko;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                // A null result tells Adulte to stop before any request is sent; the error has
                // already been shown.
                return null;
            }
        }   // GetImageFromFile

        public void Adulte()
        {
            strResultat = "";
            // A new client is built on every click with the fixed region and credentials.
            var rekoClient = new AmazonRekognitionClient(AWSCred, AWSreg);

            // With MinConfidence at 90, only labels scored at 90 or above come back, so an empty
            // list can still hide weaker matches.
            var detectModerationLabelRequest = new DetectModerationLabelsRequest()
            {
                Image = GetImageFromFile(),
                MinConfidence = 90F
            };
            if (detectModerationLabelRequest.Image == null)
                return;

            try
            {
                //-- Affiche l’image et contient le résultat en mode portrait --//
                BitmapSource source1 = imageAffiche(stream);
                int i = 0;      // Nombre de contenu détecté

                var detectModerationLabelResponse = rekoClient.DetectModerationLabels(detectModerationLabelRequest);
                // The blur is applied only when at least one label is returned.
                if (detectModerationLabelResponse.ModerationLabels.Count != 0)
                {
                    strResultat = "Contenu suggestif détecté. ";
                    // Ajout d’un flou sur l’image pour indiquer un contenu suggestif
                    imgSource.Effect = new BlurEffect()
                    {
                        Radius = 20,
                        KernelType = KernelType.Gaussian,
                        RenderingBias = RenderingBias.Quality,  // La qualité est désirée avant la performance
                    };
                    imgSource.Source = source1;
                }
                else
                {
                    strResultat = "Aucun contenu suggestif détecté\n";
                    // Cleared so the blur from a previously flagged photo does not stay on a clean
                    // one.
                    imgSource.Effect = null;
                    imgSource.Source = source1;
                }

                strResultat += "Modèle de détection " + detectModerationLabelResponse.ModerationModelVersion.ToString() + "\n\n";
                //-- Affichage de la catégorie de chaque élément détecté --//
                foreach (ModerationLabel ml in detectModerationLabelResponse.ModerationLabels)
                {
                    i++;
                    strResultat += ml.Name + "\n";
                }   // foreach
            }   // try
            catch (Exception ex)
            {
                // Only the message is shown; any text already built in strResultat is still
                // displayed afterwards.
                MessageBox.Show(ex.Message);
            }   // catch

        }   // Adulte
    }   // class
}
