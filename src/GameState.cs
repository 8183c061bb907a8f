/*
 * Holds the current screen state in a scene singleton. Static methods answer, for that state, the
 * blind size, the blind speed multiplier and whether each interface element is visible. Awake must
 * run before any static call, since each one reads instance.
 */
using UnityEngine;

public class GameState : MonoBehaviour
{
	public static GameState instance;

	public GameStates currentState;

	private void Awake()
	{
		// A later Awake on another GameState replaces this one.
		instance = this;
	}

	public static GameStates GetCurrentState()
	{
		return instance.currentState;
	}

	/// <summary>
	/// Only the stored state changes; nothing acts on the previous state.
	/// </summary>
	public static void GoTo(GameStates newState)
	{
		instance.currentState = newState;
	}

	public static float GetBlindSize()
	{
		// Example: GameOver gives 0.4, MainMenu 1, and every other state, Play and Pause included,
		// 0.
		if (instance.currentState == GameStates.GameOver)
		{
			return 0.4f;
		}
		if (instance.currentState == GameStates.MainMenu)
		{
			return 1f;
		}
		return 0f;
	}

	public static float GetBlindChangeSpeedMultiplier()
	{
		// MainMenu returns 16 and GameOver 0.5; all other states return 1.
		if (instance.currentState == GameStates.GameOver)
		{
			return 0.5f;
		}
		if (instance.currentState == GameStates.MainMenu)
		{
			return 16f;
		}
		return 1f;
	}

	public static bool ShouldShow(InterfaceElement element)
	{
		return ShouldShow(element, instance.currentState);
	}

	/// <summary>
	/// Each element lists the states it is visible in; an element without a case is hidden.
	/// </summary>
	static bool ShouldShow(InterfaceElement element, GameStates state)
	{
		switch (element)
		{
		case InterfaceElement.Blinds:
		{
			return state == GameStates.GameOver || state == GameStates.MainMenu || state == GameStates.Pause;
		}
		case InterfaceElement.Carousel:
		{
			return state == GameStates.MainMenu;
		}
		case InterfaceElement.PauseButton:
		{
			return state == GameStates.Play || state == GameStates.Pause;
		}
		case InterfaceElement.RetryPanel:
		{
			return state == GameStates.RetryEjectPanel;
		}
		case InterfaceElement.ScratchEffect:
		{
			return state == GameStates.GameOver || state == GameStates.RetryEjectPanel || state == GameStates.MainMenu || state == GameStates.Pause;
		}
		case InterfaceElement.SettingsPanel:
		{
			return state == GameStates.RetryEjectPanel || state == GameStates.MainMenu || state == GameStates.Pause;
		}
		// Stash is visible in every state except GameOver.
		case InterfaceElement.Stash:
		{
			return state != GameStates.GameOver;
		}
		case InterfaceElement.Darkness:
		{
			return state == GameStates.MainMenu || state == GameStates.GameOver;
		}
		case InterfaceElement.ActionButton:
		{
			// ActionButton is the one case not decided by state alone: it shows in any state while
			// Game.instance.BoostAvailable() is true.
			return Game.instance.BoostAvailable() || state == GameStates.MainMenu;
		}
		// Fog is the inverse case: visible everywhere but MainMenu.
		case InterfaceElement.Fog:
		{
			return state != GameStates.MainMenu;
		}
		default:
		{
			return false;
		}
		}
	}
}
