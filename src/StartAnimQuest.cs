/*
 * Drives an animator bool, named by animName, from a wake flag that WakeUp sets. The flag is
 * saved, so a loaded object shows the same animation state.
 */
using UnityEngine;
using System.IO;
using System;

public class StartAnimQuest : QuateVia.adventuremap.serialization.SaveableScript {

	bool wake;
	public string animName;

	void Start () {
		UpdateAnim();
	}

	public void WakeUp(){
		wake = true;
		UpdateAnim();
	}

	void UpdateAnim () {
		// Looks up the Animator on every call; with no Animator among the children, the flag is
		// kept but nothing is shown.
		Animator animController = this.GetComponentInChildren<Animator>();
		if(animController != null){
			animController.SetBool(animName, wake);

		}
	}

	
    public override byte[] SerializeBytes()
    {
        using (var ms = new MemoryStream())
        {
            using (var writer = new BinaryWriter(ms))
            {
                // Layout: a 32-bit version (0) followed by the wake flag; loading reapplies the
                // flag to the animator and logs read errors.
                writer.Write(0); //version
                writer.Write(wake);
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
                    wake = reader.ReadBoolean();

                    UpdateAnim();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
