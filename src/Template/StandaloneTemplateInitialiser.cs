/*
 * Gets a standalone game manager after the base initialisation step and exposes it read-only.
 */
using UnityEngine;


namespace Template
{
  public class StandaloneTemplateInitialiser : BaseTemplateInitialiser
  {
    public Game.StandaloneGameManager GameManager { get; private set; }

    protected override void OnInitialise ()
    {
      // Base setup runs first, before the manager is acquired.
      base.OnInitialise();

      GameManager = AcquireManager<Game.StandaloneGameManager>();
    }
  }
}
