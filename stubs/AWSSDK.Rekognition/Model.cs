// Replacement for the request and response classes of the AWSSDK.Rekognition package (not served
// by the NuGet registry here): only the members the three windows use. Property names are those of
// the service's JSON, so AmazonRekognitionClient sends and reads them as they are.
using System.Collections.Generic;
using System.IO;
using Amazon.Runtime;

namespace Amazon.Rekognition.Model
{
    /// <summary>What the three requests share: AWSSDK.Core signs them as its own requests.</summary>
    public abstract class AmazonRekognitionRequest : AmazonWebServiceRequest
    {
    }

    public class Image
    {
        /// <summary>The whole image file, sent to the service in base64.</summary>
        public MemoryStream Bytes { get; set; }
    }

    public class DetectModerationLabelsRequest : AmazonRekognitionRequest
    {
        public Image Image { get; set; }
        public float MinConfidence { get; set; }
    }

    public class DetectModerationLabelsResponse
    {
        public List<ModerationLabel> ModerationLabels { get; set; } = new List<ModerationLabel>();
        public string ModerationModelVersion { get; set; }
    }

    public class ModerationLabel
    {
        public string Name { get; set; }
    }

    public class DetectFacesRequest : AmazonRekognitionRequest
    {
        public Image Image { get; set; }
        public List<string> Attributes { get; set; } = new List<string>();
    }

    public class DetectFacesResponse
    {
        public List<FaceDetail> FaceDetails { get; set; } = new List<FaceDetail>();
        /// <summary>ROTATE_0, ROTATE_90, ROTATE_180 or ROTATE_270; null when the service sends none.</summary>
        public string OrientationCorrection { get; set; }
    }

    public class FaceDetail
    {
        public BoundingBox BoundingBox { get; set; }
        public AgeRange AgeRange { get; set; }
        public Gender Gender { get; set; }
        public FaceAttribute Beard { get; set; }
        public FaceAttribute Eyeglasses { get; set; }
        public FaceAttribute EyesOpen { get; set; }
        public FaceAttribute MouthOpen { get; set; }
        public FaceAttribute Mustache { get; set; }
        public FaceAttribute Smile { get; set; }
        public FaceAttribute Sunglasses { get; set; }
        public List<Emotion> Emotions { get; set; } = new List<Emotion>();
        public List<Landmark> Landmarks { get; set; } = new List<Landmark>();
        public float Confidence { get; set; }
    }

    public class AgeRange
    {
        public int Low { get; set; }
        public int High { get; set; }
    }

    public class Gender
    {
        /// <summary>"Male" or "Female", as the service sends it.</summary>
        public string Value { get; set; }
        public float Confidence { get; set; }
    }

    public static class GenderType
    {
        public const string Male = "Male";
    }

    /// <summary>A yes-or-no feature of a face (beard, glasses, open eyes...), with its confidence.</summary>
    public class FaceAttribute
    {
        public bool Value { get; set; }
        public float Confidence { get; set; }
    }

    public class Emotion
    {
        public string Type { get; set; }
        public float Confidence { get; set; }
    }

    public class Landmark
    {
        public float X { get; set; }
        public float Y { get; set; }
    }

    /// <summary>Position and size as ratios (0 to 1) of the image's width and height.</summary>
    public class BoundingBox
    {
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }

    public class CompareFacesRequest : AmazonRekognitionRequest
    {
        public Image SourceImage { get; set; }
        public Image TargetImage { get; set; }
        public float SimilarityThreshold { get; set; }
    }

    public class CompareFacesResponse
    {
        public ComparedSourceImageFace SourceImageFace { get; set; }
        public List<CompareFacesMatch> FaceMatches { get; set; } = new List<CompareFacesMatch>();
    }

    public class ComparedSourceImageFace
    {
        public BoundingBox BoundingBox { get; set; }
    }

    public class CompareFacesMatch
    {
        public float Similarity { get; set; }
        public ComparedFace Face { get; set; }
    }

    public class ComparedFace
    {
        public BoundingBox BoundingBox { get; set; }
    }
}
