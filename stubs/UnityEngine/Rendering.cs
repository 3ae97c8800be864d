// Stand-in for Unity's rendering objects (Renderer and its kinds, Material, Shader, Mesh, MeshFilter):
// own code for the headless run, not Unity's. Nothing is drawn; these hold their state so it can be read back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Property ids start at 1 and count up by first use for the whole run, so an id stays fixed
    /// until the process ends.
    /// </summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> propertyIDs = new Dictionary<string, int>();

        /// <summary>
        /// A stable id per distinct property name for the whole run.
        /// </summary>
        public static int PropertyToID(string name)
        {
            int id;
            if (!propertyIDs.TryGetValue(name, out id))
            {
                id = propertyIDs.Count + 1;
                propertyIDs[name] = id;
            }
            return id;
        }
    }

    public class Material : Object
    {
        private static readonly int colorID = Shader.PropertyToID("_Color");

        // Plain fields, so that Instantiate (which copies fields) gives an independent copy.
        private Shader shaderField;
        private Dictionary<int, float> floats = new Dictionary<int, float>();
        private Dictionary<int, Color> colors = new Dictionary<int, Color>();
        private Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        internal Renderer owner;

        public Material(Material source)
        {
            shaderField = source.shaderField;
            name = source.name;
            floats = new Dictionary<int, float>(source.floats);
            colors = new Dictionary<int, Color>(source.colors);
            vectors = new Dictionary<int, Vector4>(source.vectors);
        }

        /// <summary>
        /// The "_Color" property.
        /// </summary>
        public Color color
        {
            get { return GetColor(colorID); }
            set { SetColor(colorID, value); }
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public void SetFloat(int nameID, float value)
        {
            floats[nameID] = value;
        }

        public void SetColor(int nameID, Color value)
        {
            colors[nameID] = value;
        }

        public Color GetColor(int nameID)
        {
            Color value;
            if (colors.TryGetValue(nameID, out value)) return value;
            Vector4 v;
            return vectors.TryGetValue(nameID, out v) ? (Color)v : new Color(0f, 0f, 0f, 0f);
        }
    }

    public class Renderer : Behaviour
    {
        private Material sharedMaterialField;
        private Material ownedMaterial;
        private string sortingLayerNameField = "Default";
        private int sortingOrderField;

        /// <summary>
        /// This renderer's own copy of its material, made on first access from the shared one, as Unity does.
        /// </summary>
        public Material material
        {
            get
            {
                if (sharedMaterialField == null) return null;
                if (!ReferenceEquals(sharedMaterialField, ownedMaterial) || !ReferenceEquals(ownedMaterial.owner, this))
                {
                    Material instance = new Material(sharedMaterialField);
                    instance.name = sharedMaterialField.name + " (Instance)";
                    instance.owner = this;
                    ownedMaterial = instance;
                    sharedMaterialField = instance;
                }
                return sharedMaterialField;
            }
        }

        /// <summary>
        /// Write-only here, unlike Unity, where sharedMaterial, sortingLayerName and sortingOrder
        /// can also be read back.
        /// </summary>
        public Material sharedMaterial
        {
            set { sharedMaterialField = value; }
        }

        public string sortingLayerName
        {
            set { sortingLayerNameField = value; }
        }

        public int sortingOrder
        {
            set { sortingOrderField = value; }
        }
    }

    /// <summary>
    /// An empty body: Unity's Light has intensity, color, range and more, none of which exist in
    /// this stub.
    /// </summary>
    public sealed class Light : Behaviour
    {
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        private Color colorField = Color.white;

        public Color color
        {
            get { return colorField; }
            set { colorField = value; }
        }
    }

    public class TrailRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[2];
        private Color startColorField = Color.white;
        private Color endColorField = Color.white;
        private bool useWorldSpaceField = true;

        public int positionCount
        {
            get { return positions.Length; }
            set
            {
                if (value < 0) value = 0;
                Array.Resize(ref positions, value);
            }
        }

        /// <summary>
        /// Write-only here, unlike Unity, where startColor, endColor and useWorldSpace can also be
        /// read.
        /// </summary>
        public Color startColor
        {
            set { startColorField = value; }
        }

        public Color endColor
        {
            set { endColorField = value; }
        }

        public bool useWorldSpace
        {
            set { useWorldSpaceField = value; }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= positions.Length)
            {
                Debug.LogError("LineRenderer.GetPosition index out of bounds!");
                return Vector3.zero;
            }
            return positions[index];
        }

        /// <summary>
        /// Sets the first positions from the array; positionCount stays as it is.
        /// </summary>
        public void SetPositions(Vector3[] positions)
        {
            int count = Math.Min(positions.Length, this.positions.Length);
            Array.Copy(positions, this.positions, count);
        }

        /// <summary>
        /// Copies the positions into the array and gives how many were copied.
        /// </summary>
        public int GetPositions(Vector3[] positions)
        {
            int count = Math.Min(positions.Length, this.positions.Length);
            Array.Copy(this.positions, positions, count);
            return count;
        }
    }

    public class Mesh : Object
    {
        private Vector3[] verticesField = new Vector3[0];
        internal MeshFilter owner;

        public Mesh()
        {
        }

        internal Mesh(Mesh source)
        {
            name = source.name;
            verticesField = (Vector3[])source.verticesField.Clone();
        }

        /// <summary>
        /// A copy of the vertices each time, as Unity gives; setting copies the array in.
        /// </summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])verticesField.Clone(); }
            set { verticesField = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }
    }

    public class MeshFilter : Component
    {
        private Mesh sharedMeshField;
        private Mesh ownedMesh;

        /// <summary>
        /// This filter's own copy of its mesh, made on first access from the shared one (or a new empty mesh
        /// when none is assigned), as Unity does.
        /// </summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMeshField == null)
                {
                    ownedMesh = new Mesh();
                    ownedMesh.owner = this;
                    sharedMeshField = ownedMesh;
                }
                if (!ReferenceEquals(sharedMeshField, ownedMesh) || !ReferenceEquals(ownedMesh.owner, this))
                {
                    Mesh instance = new Mesh(sharedMeshField);
                    instance.name = sharedMeshField.name + " Instance";
                    instance.owner = this;
                    ownedMesh = instance;
                    sharedMeshField = instance;
                }
                return sharedMeshField;
            }
        }
    }
}
