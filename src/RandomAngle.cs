/*
 * Gives an object a random yaw the first time it is enabled and saves a flag recording the turn,
 * so later enables don't turn it again.
 */
using System;
using System.IO;
using UnityEngine;
using QuateVia.adventuremap.serialization;

public class RandomAngle : SaveableScript {

    bool rotated;

    void OnEnable()
    {
        if (!rotated)
        {
            // Random.Range with int arguments returns whole degrees from 0 to 359; the X and Z
            // angles are kept.
            this.transform.localEulerAngles = new Vector3(
                this.transform.localEulerAngles.x,
                UnityEngine.Random.Range(0, 360),
                this.transform.localEulerAngles.z);

            rotated = true;
        }
    }

    public override byte[] SerializeBytes()
    {
        using (var ms = new MemoryStream())
        {
            using (var writer = new BinaryWriter(ms))
            {
                // Layout: a 32-bit version (0) followed by the rotated flag; on loading, read
                // errors are logged rather than thrown.
                writer.Write(0); //version
                writer.Write(rotated);
            }

            return ms.ToArray();
        }
    }

    public override void DeserializeBytes(byte[] bytes)
    {
        using (var ms = new MemoryStream(bytes))
        {
            using (var reader = new BinaryReader(ms))
            {
                try
                {
                    reader.ReadInt32(); //version
                    rotated = reader.ReadBoolean();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
