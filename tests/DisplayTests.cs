using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 17 and 18: the score display and the effects.</summary>
public class DisplayTests : Play
{
	[Fact]
	public void TheScoreBecomesOneMeshOfItsSymbolsPlacedByTheirWidths()
	{
		Assert.Equal("00 000 00", Find<TextMesh>("Timer").text);
		ScoreDisplay score = Game.scoreDisplay;
		float Width(int symbol) => score.symbolMeshes[symbol].bounds.size.x;
		Mesh Shown() => Find<MeshFilter>("Score").mesh;

		TakeFirstPickup();
		Run("frames 2");
		Assert.Equal(score.symbolMeshes[5].vertices.Length + score.symbolMeshes[11].vertices.Length, Shown().vertices.Length);

		// "10 $": the start lies half a width right of the 1, measured over the 1, the 0 and the space.
		Game.ReceiveCash(5);
		Run("frames 2");
		Assert.Equal(3 * score.symbolMeshes[0].vertices.Length, Shown().vertices.Length);
		Assert.Equal((3 * Width(1) + Width(0) + score.spaceWidth + 3 * score.spacing) / 2, Shown().bounds.max.x, 4);

		// A retry's score of 0 shows nothing until the next cash.
		Run("click PauseButton", "click RetryButton", "frames 2");
		Assert.Empty(Shown().vertices);

		// A text may start with a space.
		score.SetText(" 1");
		Assert.Equal(score.symbolMeshes[1].vertices.Length, Shown().vertices.Length);
	}

	[Fact]
	public void EveryEffectRunsAndPooledEffectsReturnToThePool()
	{
		// Each run picks a light rig at random; the night one flickers and turns the headlights on.
		for (int i = 0; i < 10 && !Shown("NightLight"); i++)
		{
			Run("click PauseButton", "click RetryButton");
		}
		Assert.True(Shown("NightLight") && Shown("Headlights"));
		Light light = Find<Light>("NightLight");
		Color colour = light.color;
		Assert.True(Frames(() => !light.color.Equals(colour), 10));
		Assert.True(Drive(() => Game.laps >= 4));
		Run("frames 60");
		Assert.Contains(Engine.Objects, o => o.name == "Poof" && o != Game.poofPrefab);
		Assert.DoesNotContain(Engine.Objects, o => o.name == "Poof" && o.activeSelf);
		Transform bar = Game.ghosts.First(g => g.running).GetComponentsInChildren<PoliceLights>()[0].transform;
		float x = bar.localScale.x;
		Assert.True(Frames(() => bar.localScale.x == -x, 7));

		Color stripes = Find<Image>("Stripes").color;
		Run("frames 1");
		Assert.NotEqual(stripes, Find<Image>("Stripes").color);
		Assert.InRange(Game.music.timeSamples, 0.1f * Game.music.clip.samples, 0.9f * Game.music.clip.samples);
		Run("click PauseButton", "click EjectButton", "frames 30", "click VanTile", "click VanCard", "frames 30");
		Assert.NotEqual(Vector3.zero, Engine.Find("BuyLabel").transform.localScale);
		Assert.True(Engine.Find("VanCard").transform.localScale.x > Engine.Find("TaxiCard").transform.localScale.x);
	}
}
