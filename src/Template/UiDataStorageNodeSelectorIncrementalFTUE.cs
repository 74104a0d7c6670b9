/*
 * Binds the enumeration-based storage node selector to its own nested State enum.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


using DallaVo.Ui;

using DallaVo;
using DallaVo.Data;

namespace Template
{
  public class UiDataStorageNodeSelectorIncrementalFTUE : UiDataStorageNodeSelectorEnumeration<UiDataStorageNodeSelectorIncrementalFTUE.State>
  {
    /// <summary>
    /// Declaration order gives Start, Upgrade and Done the underlying values 0, 1 and 2.
    /// </summary>
    public enum State
    {
      Start,
      Upgrade,
      Done
    }
  }
}
