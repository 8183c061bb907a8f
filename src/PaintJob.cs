/*
 * Repaints a renderer with one replacement material or restores its materials from Start,
 * rebuilding the whole shared array every frame so the index can change at any time.
 */
using UnityEngine;

public class PaintJob : MonoBehaviour
{
	public MeshRenderer paintTarget;
	public Material[] replacements;
	Material[] originalMaterials;

	[Space(10)]
	public int replaceAllMaterialsWithIndex = -1;

	void Start()
	{
		originalMaterials = paintTarget.sharedMaterials;
	}

	void Update()
	{
		bool usingOriginals = replaceAllMaterialsWithIndex < 0 || replaceAllMaterialsWithIndex >= replacements.Length;
		Material[] mats = paintTarget.sharedMaterials;
		for (int n = 0; n < mats.Length; n++)
		{
			// originalMaterials is indexed by slot, so the renderer must keep the slot count it
			// had at Start.
			mats[n] = usingOriginals ? originalMaterials[n] : replacements[replaceAllMaterialsWithIndex];
		}
		paintTarget.sharedMaterials = mats;
	}
}
