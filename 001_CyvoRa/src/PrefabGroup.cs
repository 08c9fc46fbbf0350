/*
 * A component that only exposes an inspector array of prefabs; its Start and Update are empty.
 */
using UnityEngine;
using DordaZo;

public class PrefabGroup : MonoBehaviour
{
  /////////////////////////////////
  // Public Members
  /////////////////////////////////
  public GameObject[] prefabArray;

  /////////////////////////////////
  // MonoBehaviour
  /////////////////////////////////
  protected void Start()
  {

  }

  protected void Update()
  {

  }
}
