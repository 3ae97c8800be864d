// Stand-in for Unity's Animator: own code for the headless run, not Unity's.
// No clips play; the animator holds its parameters (a parameter exists once it has been set) and each frame
// sends OnAnimatorMove and OnAnimatorIK(0) to the enabled scripts on its object, as Unity's animation step does.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Unity's enum also has Int (3); this stub has no Int, so int parameters cannot be described
    /// here.
    /// </summary>
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Bool = 4,
        Trigger = 9
    }

    public class AnimatorControllerParameter
    {
        private string nameField = "";
        private int nameHashField;

        /// <summary>
        /// Write-only here, while Unity's name can also be read; this stub only stores the name and
        /// its hash.
        /// </summary>
        public string name
        {
            set
            {
                nameField = value;
                nameHashField = Animator.StringToHash(value);
            }
        }

        public int nameHash
        {
            get { return nameHashField; }
        }

        public AnimatorControllerParameterType type { get; set; }
    }

    public class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> hashNames = new Dictionary<int, string>();

        private class Parameter
        {
            public int hash;
            public AnimatorControllerParameterType type;
            public float floatValue;
            public bool boolValue;
        }

        // Parameters in the order they were first set; plain fields so Instantiate copies them.
        private List<Parameter> parameterList = new List<Parameter>();
        private bool fireEventsField = true;

        /// <summary>
        /// The last look-at target and weights given for IK (weight, body, head, eyes, clamp).
        /// </summary>
        internal Vector3 lookAtPosition;
        internal float lookAtWeight;
        internal float[] lookAtWeights = new float[] { 0f, 0f, 1f, 0f, 0.5f };

        /// <summary>
        /// A stable id per name (FNV-1a of its characters), the same in every run.
        /// </summary>
        public static int StringToHash(string name)
        {
            if (name == null) name = "";
            uint hash = 2166136261u;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                hash ^= b;
                hash *= 16777619u;
            }
            int result = unchecked((int)hash);
            hashNames[result] = name;
            return result;
        }

        /// <summary>
        /// Write-only here, and the stored value is read by nothing because no clips or animation
        /// events run; Unity's fireEvents can also be read, and it gates the events of the playing
        /// clips.
        /// </summary>
        public bool fireEvents
        {
            set { fireEventsField = value; }
        }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                AnimatorControllerParameter[] result = new AnimatorControllerParameter[parameterList.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    Parameter p = parameterList[i];
                    string parameterName;
                    if (!hashNames.TryGetValue(p.hash, out parameterName)) parameterName = "";
                    result[i] = new AnimatorControllerParameter();
                    result[i].name = parameterName;
                    result[i].type = p.type;
                }
                return result;
            }
        }

        private Parameter Find(int hash)
        {
            foreach (Parameter p in parameterList)
            {
                if (p.hash == hash) return p;
            }
            return null;
        }

        /// <summary>
        /// The parameter to set, made on first use; null (with Unity's warning) when it exists with another type.
        /// </summary>
        private Parameter ForSet(int hash, AnimatorControllerParameterType type)
        {
            Parameter p = Find(hash);
            if (p == null)
            {
                p = new Parameter();
                p.hash = hash;
                p.type = type;
                parameterList.Add(p);
                return p;
            }
            bool boolLike = (p.type == AnimatorControllerParameterType.Bool || p.type == AnimatorControllerParameterType.Trigger)
                && (type == AnimatorControllerParameterType.Bool || type == AnimatorControllerParameterType.Trigger);
            if (p.type != type && !boolLike)
            {
                Debug.LogWarning("Parameter type mismatch for parameter " + NameOf(hash) + " on " + name);
                return null;
            }
            return p;
        }

        private static string NameOf(int hash)
        {
            string parameterName;
            return hashNames.TryGetValue(hash, out parameterName) ? "'" + parameterName + "'" : "hash " + hash;
        }

        public void SetBool(string name, bool value)
        {
            SetBool(StringToHash(name), value);
        }

        public void SetBool(int id, bool value)
        {
            Parameter p = ForSet(id, AnimatorControllerParameterType.Bool);
            if (p != null) p.boolValue = value;
        }

        public void SetFloat(int id, float value)
        {
            Parameter p = ForSet(id, AnimatorControllerParameterType.Float);
            if (p != null) p.floatValue = value;
        }

        public float GetFloat(int id)
        {
            // A parameter that was never set reads as 0 with no warning, unlike Unity, which logs
            // that the parameter does not exist.
            Parameter p = Find(id);
            return p == null ? 0f : p.floatValue;
        }

        public void SetLookAtPosition(Vector3 lookAtPosition)
        {
            this.lookAtPosition = lookAtPosition;
        }

        public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f)
        {
            lookAtWeight = weight;
            lookAtWeights = new float[] { weight, bodyWeight, headWeight, eyesWeight, clampWeight };
        }

        internal override void EngineUpdate()
        {
            GameObject go = gameObject;
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.destroyed && mb.enabled) Engine.Send(mb, "OnAnimatorMove");
            }
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.destroyed && mb.enabled) Engine.Send(mb, "OnAnimatorIK", 0);
            }
        }
    }
}
