// Stand-in for the Unity engine: Animator keeping the values set on it, state machine behaviours, particles.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public float speed { get; set; } = 1f;

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            return bools.TryGetValue(name, out bool v) && v;
        }

        protected internal override void OnCloned(Component source)
        {
            bools = new Dictionary<string, bool>(bools);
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
