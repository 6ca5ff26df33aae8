/*
 * Shows one character's model in a menu scene. Init clears any earlier model and stores the data,
 * then the LoadModel coroutine builds the rig and models from that data and plays the pose that
 * matches the current state. The pose, item and colour methods act only once an AnimatedCharacter
 * has been found. Clicks report the data through selectedAction only after loading has finished.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class Avatar : MonoBehaviour 
{
	CharacterData data;

	public int index;
	public Transform target = null;
	public UnityAction<CharacterData> selectedAction;

	GameObject model;
	AnimatedCharacter anim;
	AvatarRotate rotate;

	bool loaded = false;
	public AvatarState state = AvatarState.Normal;

	/// <summary>
	/// Write-only, and it forwards to the AvatarRotate fetched in Awake, so it can't be set before
	/// Awake has run.
	/// </summary>
	public bool AllowDrag
	{
		set 
		{
			rotate.allowDrag = value;
		}
	}

    void Awake () 
	{
		rotate = GetComponent<AvatarRotate>();
    }

    void Start()
    {
        // Turns to face the target on the horizontal plane only, keeping its own height, then
        // passes that rotation to AvatarRotate.
        if (target)
        {
			// Look AT the base;
            transform.LookAt(new Vector3(target.position.x, transform.position.y, target.position.z));
			rotate.SetRotation(transform.rotation);
        }
    }

	public void Init(CharacterData data)
	{
		Clear();
		this.data = data;
	}

	public bool Contains(CharacterData data)
	{
		return (this.data == data);
	}

	public CharacterData GetData()
	{
		return data;
	}

	public IEnumerator LoadModel()
	{
		loaded = false;
		if (data == null)
		{
			 yield break;
		}
		yield return AnimatedCharacter.LoadRig(data, gameObject);

		// Inactive objects are included in the search because the model is switched on only after
		// its models finish loading.
		anim = GetComponentInChildren<AnimatedCharacter>(true);
		if (anim != null)
		{
			model = anim.gameObject;
			yield return anim.LoadModels(data);
			model.gameObject.SetActive(true);

			anim.SetLayerWeight("unarmed", 0.75f);
			anim.SetWeaponAnimLayer();
		}

		loaded = true;

		// A state set before loading is applied once the model exists; Normal makes no call.
		switch(state)
		{
			case AvatarState.Wounded:
				Wounded(); break;
			case AvatarState.Injured:
				Injured(); break;
			case AvatarState.Dead:
				Dead(); break;
		}
	}
	
	public void Clear()
	{
		data = null;
		if (model != null)
		{
			// Destroy takes effect at the end of the frame: the old model leaves the avatar now, so a
			// model loaded in the same frame is the one found.
			model.transform.SetParent(null);
			Destroy(model);
		}
	}

	public void UpdateItems()
	{
		if(anim)
		{
			anim.RemoveItems();
			StartCoroutine(anim.LoadItemModels(data));
		}
	}

	public void UpdateColour(int index, Color color)
	{
		if(anim)
		{
			// The slot index forms the material property name, e.g. index 1 gives "_CustomColor1".
			anim.SetMaterialColor("_CustomColor" + index, color);
		}
	}

	public void Victory()
	{
		if(anim)
		{
			anim.TriggerTaunt(AnimatedCharacter.GetRNG().Range(0,2));
		}
	}

	public void Default()
	{
		if(anim)
		{
			anim.SetLayerWeight("unarmed", 0.75f);
			anim.SetItemVisibility(true, true);
			anim.SetTrigger("injured_to_idle");
			anim.SetWeaponAnimLayer();
			anim.ResetItemVisibility();
		}
	}

	public void Wounded()
	{
		if(anim)
		{
			anim.SetLayerWeight("unarmed", 0.0f);
			anim.SetTrigger("stunned");
		}
	}

	public void Injured()
	{
		if(anim)
		{
			anim.SetLayerWeight("unarmed", 0.0f);
			anim.SetItemVisibility(false, false);
			anim.SetTrigger("injured");
		}
	}

	public void Dead()
	{
		if(anim)
		{
			anim.SetLayerWeight("unarmed", 0.0f);
			anim.SetItemVisibility(false, false);
			anim.SetTrigger("dead");
		}
	}

	void OnMouseUpAsButton()
	{
		// Clicks are ignored until LoadModel has set loaded.
		if(anim && loaded) 
		{
			if(selectedAction != null)
			{
				selectedAction.Invoke(data);
			}
		}
	}
}
