// Stand-in for Unity's rendering objects (Renderer and its kinds, Material, Shader, Mesh, MeshFilter):
// own code for the headless run, not Unity's. Nothing is drawn; these hold their state so it can be read back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> propertyIDs = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        /// <summary>
        /// Gives the shader of that name; headless there is no shader list, so every name is found, one object per name.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader shader;
            if (name == null) return null;
            if (!found.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader(name);
                found[name] = shader;
            }
            return shader;
        }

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

        public Material(Shader shader)
        {
            shaderField = shader;
            colors[colorID] = Color.white;
        }

        public Material(Material source)
        {
            shaderField = source.shaderField;
            name = source.name;
            floats = new Dictionary<int, float>(source.floats);
            colors = new Dictionary<int, Color>(source.colors);
            vectors = new Dictionary<int, Vector4>(source.vectors);
        }

        public Shader shader
        {
            get { return shaderField; }
            set { shaderField = value; }
        }

        /// <summary>
        /// The "_Color" property.
        /// </summary>
        public Color color
        {
            get { return GetColor(colorID); }
            set { SetColor(colorID, value); }
        }

        public bool HasProperty(string name)
        {
            return HasProperty(Shader.PropertyToID(name));
        }

        public bool HasProperty(int nameID)
        {
            return floats.ContainsKey(nameID) || colors.ContainsKey(nameID) || vectors.ContainsKey(nameID);
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public void SetFloat(int nameID, float value)
        {
            floats[nameID] = value;
        }

        public float GetFloat(string name)
        {
            return GetFloat(Shader.PropertyToID(name));
        }

        public float GetFloat(int nameID)
        {
            float value;
            return floats.TryGetValue(nameID, out value) ? value : 0f;
        }

        public void SetInt(string name, int value)
        {
            SetFloat(name, value);
        }

        public void SetInt(int nameID, int value)
        {
            SetFloat(nameID, value);
        }

        public void SetColor(string name, Color value)
        {
            SetColor(Shader.PropertyToID(name), value);
        }

        public void SetColor(int nameID, Color value)
        {
            colors[nameID] = value;
        }

        public Color GetColor(string name)
        {
            return GetColor(Shader.PropertyToID(name));
        }

        public Color GetColor(int nameID)
        {
            Color value;
            if (colors.TryGetValue(nameID, out value)) return value;
            Vector4 v;
            return vectors.TryGetValue(nameID, out v) ? (Color)v : new Color(0f, 0f, 0f, 0f);
        }

        public void SetVector(string name, Vector4 value)
        {
            SetVector(Shader.PropertyToID(name), value);
        }

        public void SetVector(int nameID, Vector4 value)
        {
            vectors[nameID] = value;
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
            set
            {
                sharedMaterialField = value;
                ownedMaterial = value;
                if (!ReferenceEquals(value, null)) value.owner = this;
            }
        }

        public Material sharedMaterial
        {
            get { return sharedMaterialField; }
            set { sharedMaterialField = value; }
        }

        public string sortingLayerName
        {
            get { return sortingLayerNameField; }
            set { sortingLayerNameField = value; }
        }

        public int sortingOrder
        {
            get { return sortingOrderField; }
            set { sortingOrderField = value; }
        }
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

        public Color startColor
        {
            get { return startColorField; }
            set { startColorField = value; }
        }

        public Color endColor
        {
            get { return endColorField; }
            set { endColorField = value; }
        }

        public bool useWorldSpace
        {
            get { return useWorldSpaceField; }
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
        private Vector3[] normalsField = new Vector3[0];
        private int[] trianglesField = new int[0];
        private Bounds boundsField;
        internal MeshFilter owner;

        public Mesh()
        {
        }

        internal Mesh(Mesh source)
        {
            name = source.name;
            verticesField = (Vector3[])source.verticesField.Clone();
            normalsField = (Vector3[])source.normalsField.Clone();
            trianglesField = (int[])source.trianglesField.Clone();
            boundsField = source.boundsField;
        }

        /// <summary>
        /// A copy of the vertices each time, as Unity gives; setting copies the array in.
        /// </summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])verticesField.Clone(); }
            set { verticesField = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])normalsField.Clone(); }
            set { normalsField = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        /// <summary>
        /// Setting the triangles recalculates the bounds from the vertices, as Unity does.
        /// </summary>
        public int[] triangles
        {
            get { return (int[])trianglesField.Clone(); }
            set
            {
                trianglesField = value == null ? new int[0] : (int[])value.Clone();
                RecalculateBoundsInternal();
            }
        }

        public int vertexCount
        {
            get { return verticesField.Length; }
        }

        public Bounds bounds
        {
            get { return boundsField; }
            set { boundsField = value; }
        }

        private void RecalculateBoundsInternal()
        {
            if (verticesField.Length == 0)
            {
                boundsField = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Bounds b = new Bounds(verticesField[0], Vector3.zero);
            for (int i = 1; i < verticesField.Length; i++) b.Encapsulate(verticesField[i]);
            boundsField = b;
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
            set
            {
                sharedMeshField = value;
                ownedMesh = value;
                if (!ReferenceEquals(value, null)) value.owner = this;
            }
        }

        public Mesh sharedMesh
        {
            get { return sharedMeshField; }
            set { sharedMeshField = value; }
        }
    }
}
