/*
 * Extends the idle template's per-frame Update with a timer that, every CycleTime seconds, passes
 * Volume's whole units to ProcessProduct and carries the fraction forward.
 */
using Template;
using UnityEngine;

namespace Game
{
    public sealed class IdleGameManager : IdleTemplateGameManager
    {
        float exampleTimer;
        double exampleProduct;

        void ExampleProcessing()
        {
            exampleTimer += Time.deltaTime;

            if (exampleTimer >= CycleTime)
            {
                exampleProduct += Volume;
                // Truncating keeps the remainder for later cycles: a Volume of 2.5 yields 2, then
                // 3, then 2 again.
                int newProduct = (int)exampleProduct;
                ProcessProduct(newProduct);
                exampleTimer -= CycleTime;
                exampleProduct -= newProduct;
            }
        }

        protected override void Update()
        {
            base.Update();

            ExampleProcessing();
        }
    }
}
