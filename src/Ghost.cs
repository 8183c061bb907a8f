using UnityEngine;

[SelectionBase]
public class Ghost : MonoBehaviour
{
	public bool running;
	public bool crashed;
	public float timeOffset;
	public Game game;
	public float lane;
	public float laneTarget;
	public int frameIndex;
	public float scaleFactor;
	public bool vulnerable;
	public float invincibleTime = 1f;
	public Rigidbody rb;
	public float previousPhase;
	public bool passedGo;
	public int shouldWait;
	float timeOfCrash;
	public float progress;
	public Game.GhostFrame currentFrame;
	public int nextLaneSwitchFrameIndex;
	public int lapSpawned;
	public bool turnedOver;

	// Ice mode is applied from the side of the Game, not the Ghost.
	// However, the materials are set from the Ghost.
	[Header("Ice Mode")]
	public bool iceMode;
	public GameObject normalCar; // The normal Ghost cop-car.
	public GameObject iceCar; // The iceMode ghost cop-car.

	[Header("Signaling")]
	public bool signalBrake;
	public bool signalLeft;
	public bool signalRight;
	public bool signalRed;
	public bool signalBlue;
	public bool alert;
	public MeshRenderer signalMesh;
	public Material brakeSignalOn;
	public Material brakeSignalOff;
	public Material directionSignalOn;
	public Material directionSignalOff;
	public Material redLightOn;
	public Material redLightOff;
	public Material blueLightOn;
	public Material blueLightOff;
	public GameObject[] signalLeftObjects;
	public GameObject[] signalRightObjects;
	public Material[] materials;
	int flashPhaseOffset; // An offset to add to frameCount to get a unique flash phase
	public GameObject responsibleSign;
	
	/// <summary>
	/// Each ghost builds its own material array from the prefab's shared materials, so later
	/// per-ghost signal changes never touch shared assets.
	/// </summary>
	void Awake()
	{
		// This ensures that every ghost passes every shared material on to
		// it's own material copies. If the materials were to change while
		// they were still shared the ghost might get the wrong ones. As an
		// extra precaution we perform this replacement of all the instances
		// in awake, as oppossed to on spawn. This ensures the game behaves in
		// a consistent way no matter what happens in the editor to Game.
		Material[] mats = signalMesh.sharedMaterials;
		for (int n = 0; n < signalMesh.sharedMaterials.Length; n++)
		{
			// Assumes this mesh has no more material slots than the prefab's signal mesh.
			mats[n] = Game.instance.ghostPrefab.signalMesh.sharedMaterials[n];
		}
		signalMesh.materials = mats;

		// Per-ghost phase offset so the light flashing of different ghosts drifts out of step.
		flashPhaseOffset = Random.Range(0, 255);
	}

	void Update()
	{
		if (game.AreCopCarsStuck()) return;

		scaleFactor = Mathf.MoveTowards(scaleFactor, 1, Time.deltaTime * game.car.growSpeed);

		// Scale
		Vector3 p = transform.position;
		// Sinks the car while it grows: scaleFactor 0.5 or less gives y = -2, 0.75 gives about
		// -0.59, 1 gives 0.
		p.y = (Mathf.Pow(Mathf.Clamp01(2 * (scaleFactor - 0.5f)), 0.5f) - 1) * 2;

		if (fadingOut)
		{
			// A fading ghost rises up to 100 units as fadeOutPhase falls from 1 to 0, about ten
			// seconds at one unit per second.
			p.y += (1 - fadeOutPhase) * 100;
		}
		transform.position = p;

		if (fadingOut)
		{
			fadeOutPhase = Mathf.Clamp01(fadeOutPhase - Time.deltaTime / 10);
		}

		// Also fires for a ghost whose fadeOutPhase is 0 without fading, so spawners must set it
		// above zero.
		if (fadeOutPhase == 0)
		{
			Explode();
		}

		transform.localScale = game.car.scale * scaleFactor * Vector3.one;

		// Switch lane position without lerping
		lane = laneTarget;

		Material[] mats = signalMesh.sharedMaterials;

		// SIGNALLING
		signalBrake = currentFrame.speedBoost < 1f || !running;
		// Fast toggle has a 20-frame period, slow toggle 10 frames, each on for half the period.
		bool toggleFast = ((Time.frameCount + flashPhaseOffset) % 20 < 10);
		bool toggleSlow = ((Time.frameCount + flashPhaseOffset) % 10 < 5);

		// Direction signals are pretty complicated because ghosts might have
		// more frames of duration in a particular section of track than the
		// corresponding part in the player's frame history. This leads to
		// strange situations where we can't know if a ghost signalled in
		// advance.
		//
		// The solution here is to check if the ghost will change lanes when
		// we're likely to recognise that it is changing lanes based on it's
		// progress. If we're not sure what the ghost's intent is then we
		// have no signal at all.
		if (!game.rewinding)
		{
			// Indexes game.recording directly, so both indices must stay inside the recording.
			bool nearLaneSwitch = game.recording[nextLaneSwitchFrameIndex].progress - game.recording[frameIndex].progress < 0.25f;
			float laneDelta = game.recording[nextLaneSwitchFrameIndex].lane - game.recording[frameIndex].lane;
			signalLeft = toggleSlow && ((nearLaneSwitch && laneDelta > 0.01f) || crashed || (!running && !alert));
			signalRight = toggleSlow && ((nearLaneSwitch && laneDelta < -0.01f) || crashed || (!running && !alert));
			// Slots 5, 6, 7, 10 and 12 are fixed positions in the signal mesh's material array;
			// reordering the mesh materials breaks these.
			mats[5] = signalLeft  ? directionSignalOn : directionSignalOff;
			mats[6] = signalRight ? directionSignalOn : directionSignalOff;
			mats[7] = signalBrake ? brakeSignalOn : brakeSignalOff;

			if (frameIndex >= nextLaneSwitchFrameIndex)
			{
				nextLaneSwitchFrameIndex = game.CalculateNextLaneSwitchFrameIndex(frameIndex);
			}
		}
		else
		{
			// Reset while rewinding so the search starts over from the recording's beginning
			// afterwards.
			nextLaneSwitchFrameIndex = 0;
		}

		signalRed = !toggleFast;
		signalBlue = toggleFast;
		mats[10] = signalRed ? redLightOn : redLightOff;
		mats[12] = signalBlue ? blueLightOn : blueLightOff;

		signalMesh.materials = mats;

		// Only one direction's indicator objects are shown at a time.
		for (int n = 0; n < signalLeftObjects.Length; n++)
		{
			signalLeftObjects[n].SetActive(signalLeft && !signalRight);
		}
		for (int n = 0; n < signalRightObjects.Length; n++)
		{
			signalRightObjects[n].SetActive(signalRight && !signalLeft);
		}

		if (responsibleSign)
		{
			// Shown on the responsible ghost and on any ghost that is parked without having
			// crashed.
			responsibleSign.SetActive(this == game.responsibleGhost || (!running && !crashed));
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Add New Ghost"))
		{
			// Spawn a new ghost when we cross the finish line
			if (running && !game.gameOver && !crashed && !game.IsPlayerFlyingARocket())
			{

				// Only the responsible ghost spawns, so one finish-line crossing adds one ghost
				// however many cross it.
				if (this == game.responsibleGhost)
				{
					if (running)
					{
						game.SpawnGhost();
					}
				}
			}
		}
		if (other.CompareTag("Player"))
		{
			if (game.IsPlayerFlyingARocket())
			{
				Explode();

				game.crashSound.Play();
				game.blitz.Flash();
			}
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		// If you're not running then you don't have any AI at all. You'll
		// only reset when the player collides into an obstacle.
		if (!running)
		{
			return;
		}

		if (collision.gameObject.CompareTag("Ghost"))
		{
			Ghost otherGhost = collision.gameObject.GetComponent<Ghost>();
			// Wraps the phase difference into [-0.5, 0.5) to decide which ghost is ahead on a
			// looping track; the other one waits.
			if (otherGhost && Mathf.Repeat(previousPhase - otherGhost.previousPhase + 0.5f, 1) - 0.5f > 0)
			{
				otherGhost.shouldWait += game.ghostWaitFrameCount;
			}
			else
			{
				shouldWait += game.ghostWaitFrameCount;
			}
			game.GhostHitsGhost(this, otherGhost);
		}

		if (collision.gameObject.CompareTag("Obstacle"))
		{
			if (game.gameOver)
			{
				// Launch ghost cars up
				Vector3 collisionPoint = 0.5f * (collision.transform.position + transform.position);
				// Only after game over do obstacles throw ghosts upward.
				rb.AddForceAtPosition(2500 * Vector3.up, collisionPoint);

				if (!crashed)
				{
					Crash();
					game.smallCrashSound.Play();
				}
			}
		}
	}

	/// <summary>
	/// Crash time is recorded only on the first crash, so repeated hits do not extend
	/// invincibility.
	/// </summary>
	public void Crash(Transform otherTransform)
	{
		if (!crashed)
		{
			timeOfCrash = Time.time;
		}
		running = false;
		crashed = true;
		rb.isKinematic = false;
	}

	public void Crash()
	{
		Crash(transform);
	}

	/// <summary>
	/// Removes itself from game.ghosts before despawning so the list never holds pooled objects.
	/// </summary>
	public void Explode()
	{
		Game.PlayExplosionEffect(transform.position);

		game.ghosts.Remove(this);
		TrashMan.despawn(gameObject);
	}

	public void FadeOut()
	{
		fadingOut = true;
		rb.isKinematic = true;
	}

	public bool fadingOut;
	[Range(0, 1)]
	public float fadeOutPhase;

	/// <summary>
	/// A crashed ghost stays indestructible for invincibleTime seconds after its first crash.
	/// </summary>
	public bool IsDestructible()
	{
		return crashed && Time.time - timeOfCrash > invincibleTime;
	}
}
