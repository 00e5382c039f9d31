// Stand-in for the Unity engine: namespaces whose types are still to come.
namespace UnityEngine.UI { class _N { } }
namespace UnityEngine.Events { class _N { } }
namespace UnityEngine.EventSystems { class _N { } }
namespace UnityEngine.SceneManagement { class _N { } }
namespace UnityEngine.Networking { class _N { } }
namespace TMPro { class _N { } }
