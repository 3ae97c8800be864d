using QuateVia;
using UnityEngine;

/// <summary>
/// One instance of T: the one in the scene, else one added to the persistent object on first use.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T instance;

    public static T Instance
    {
        get
        {
            // Unity's null check also matches a destroyed instance, so a destroyed one is looked
            // up again.
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
                // Without a persistent object and with none in the scene, Instance returns null.
                if (instance == null && Game.PersistentObject != null)
                {
                    instance = Game.PersistentObject.AddComponent<T>();
                }
            }
            return instance;
        }
    }
}
