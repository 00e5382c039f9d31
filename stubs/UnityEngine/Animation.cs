// Stand-in for the Unity engine: Animator, state machine behaviours, particles.
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;

        /// <summary>
        /// This stub has an empty body and drops the value, unlike Unity, which sets the Animator's
        /// bool parameter of that name.
        /// </summary>
        public void SetBool(string name, bool value)
        {
        }
    }

    public struct AnimatorStateInfo
    {
        string stateName;

        public AnimatorStateInfo(string name)
        {
            stateName = name;
        }

        public bool IsName(string name)
        {
            return stateName == name;
        }
    }

    public abstract class StateMachineBehaviour : Object
    {
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmitting = 1
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; } = true;

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            isPlaying = false;
        }
    }
}
