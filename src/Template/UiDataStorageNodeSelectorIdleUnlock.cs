using DallaVo.Ui;

namespace Template
{
  /// <summary>
  /// Selector keyed by State; its value picks the locked or the unlocked look of a menu button.
  /// </summary>
  public class UiDataStorageNodeSelectorIdleUnlock : UiDataStorageNodeSelectorEnumeration<UiDataStorageNodeSelectorIdleUnlock.State>
  {
    public enum State
    {
      Locked,
      Unlocked
    }
  }
}
