/*
 * Drives a looping seasonal cycle. A time value grows each frame and is folded into 0..1 by
 * PingPong. Through curves and a gradient it sets autumn colours on renderers and the snow blend
 * factor on LerpTextureScript objects. Above a threshold it spawns a snow particle system, and
 * below it removes it again. Start registers UDP command handlers for pause, speed and time, and
 * OnDestroy unregisters them so they stop with the scene.
 */
using System;
using UnityEngine;

public class TimeOfYearController : BaseGame {

    public ParticleSystem snowPref;
    public Transform snowParent;
    private ParticleSystem snow;

    public Gradient autumnColor;
    public AutumnObject[] autumnRenderers;
    public LerpTextureScript[] snowObjects;

    public AnimationCurve autumnCurve;
    public AnimationCurve lerpCurve;

    public bool AvtoUpdate = true;
    public float speed = 0.05f;
    private float t = 0f;
    [SerializeField, Range(0f, 1f)]
    private float _t;
    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();

        // An argument of "true", in any case, pauses the cycle; any other text resumes it.
        UDPController.Register("pause", (cmd) => {
            SetAvtoUpdate(cmd.ToLower() != "true");
        });

        UDPController.Register("spch", (cmd) => {
            // Expects "index|flag", e.g. "2|true" sets speed 0.1. A flag that is present but not
            // true drops the command, and indices outside 0–3 change nothing.
            string[] arr = cmd.Split('|');
            if (arr.Length > 1 && arr[1].ToLower() != "true") return;
            if (arr[0] == "0")
                SetSpeed(0.025f);
            else if (arr[0] == "1")
                SetSpeed(0.05f);
            else if (arr[0] == "2")
                SetSpeed(0.1f);
            else if (arr[0] == "3")
                SetSpeed(0.15f);
        });

        UDPController.Register("mnt", (cmd) => {
            SetTime(float.Parse(cmd, XMLSystem.Xml.XmlDocumentNode.CurrentCulture));
        });
    }

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();

        // t grows without bound and PingPong folds it, e.g. t = 1.3 gives 0.7, so at speed 0.05
        // one full 0→1→0 loop lasts 40 seconds. While paused, _t is still computed from t, so
        // SetTime shows at once.
        if (AvtoUpdate)
            _t = Mathf.PingPong(t += Time.deltaTime * speed, 1f);
        else
            _t = Mathf.PingPong(t, 1f);

        float percent = autumnCurve.Evaluate(_t);
        float lerp = lerpCurve.Evaluate(_t);
        Color col = autumnColor.Evaluate(percent);

        Array.ForEach(autumnRenderers, val => { val.SetColor(col); });
        Array.ForEach(snowObjects, val => { val.lerp = lerp; });

        // A percent of exactly 0.6 changes nothing; only one snow system exists at a time.
        if(percent > 0.6f)
        {
            if(snow == null)
                snow = Instantiate(snowPref, snowParent);
        }
        else if(percent < 0.6f)
        {
            if(snow != null)
            {
                snow.Stop();
                // The system stops emitting first and its object is destroyed five seconds later,
                // letting live particles fade.
                Destroy(snow.gameObject, 5f);
                snow = null;
            }
        }
    }

    public void SetAvtoUpdate(bool avtoUpdate)
    {
        AvtoUpdate = avtoUpdate;
    }

    public void SetSpeed(float _speed)
    {
        speed = _speed;
    }

    public void SetTime(float _time)
    {
        t = _time;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        UDPController.Unregister("pause");
        UDPController.Unregister("spch");
        UDPController.Unregister("mnt");
    }

    [System.Serializable]
    public class AutumnObject
    {
        public MeshRenderer autumnRenderer;
        public string PropertyName;
        public int indexMaterial;
        private Material mat;
        public Material Material
        {
            get
            {
                // Caches the renderer's material instance on first use, so every later colour
                // change goes to that same instance.
                if (mat == null)
                    mat = autumnRenderer.materials[indexMaterial];
                return mat;
            }
        }

        public void SetColor(Color col)
        {
            Material.SetColor(PropertyName, col);
        }
    }

}
