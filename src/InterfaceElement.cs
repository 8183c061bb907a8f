/*
 * Names eleven interface elements; the trailing COUNT gets value 11, their number.
 */
using UnityEngine;
using UnityEngine.UI;

public enum InterfaceElement
{
Stash,
PauseButton,
SettingsPanel,
RetryPanel,
Blinds,
Carousel,
GreyEffect,
ScratchEffect,
Darkness,
ActionButton,
Fog,
COUNT
};
