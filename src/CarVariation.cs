/*
 * Per-car settings: character id, speed multiplier, auto-speed amount and the carried-item
 * attachment point.
 */
using UnityEngine;
using System;

public class CarVariation : MonoBehaviour
{
    public string characterID;
    [Range(0, 2)]
    public float speedMultiplier = 1;
    [Range(-1, 1)]
    public float autoSpeedAmount = 0.1f;
    public Transform itemHolder;
}
