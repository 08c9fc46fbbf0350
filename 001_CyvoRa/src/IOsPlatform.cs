/*
 * Holds one global flag, osOperation, which starts as false.
 */
using UnityEngine;
using DordaZo;
using CyvoRa;

public class IOsPlatform
{
  public static bool osOperation = false;
}
