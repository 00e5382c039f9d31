namespace Emgu.CV { class _N { } }
namespace Emgu.CV.Structure { class _N { } }
namespace Emgu.CV.CvEnum { class _N { } }
namespace Emgu.CV.Util { class _N { } }
