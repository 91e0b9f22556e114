/*
 * Acts as a pit for familiar blocks and adds a particle effect child on start. It counts only
 * tiles tagged FamiliarDeathBlock as pits and asks blocks to fall with destroysFamiliars true at
 * priority 10.
 */
using UnityEngine;

public class FamiliarDeathBlock : DeathBlock
{
	public GameObject PitParticleEffectPrefab;

	protected override void Start()
	{
		base.Start();
		
		GameObject pitParticleGameObject = (GameObject)Instantiate(PitParticleEffectPrefab);
		pitParticleGameObject.transform.parent = transform;
		pitParticleGameObject.transform.localPosition = new Vector3(0, transform.localScale.y * -0.25f, -1);
		pitParticleGameObject.transform.localScale = new Vector3(1, 1, .5f);
		pitParticleGameObject.particleSystem.renderer.sortingLayerName = "GUI";
	}
	
	protected override Action GetFallContract(Block block)
	{
		return block.FallContract(true, 10);
	}
	
	protected override bool IsThereAPitAt(int x, int y)
	{
		return Grid.IsTaggedBlockAt(x, y, "FamiliarDeathBlock");
	}
}
