/*
 * Scatter that turns placed copies of session item sources into slices. When a placed unit and its
 * original both carry a SessionItem and the original is a prefab or source, the copy's item
 * component is destroyed and the source creates a slice on that GameObject. When scattering
 * finishes, every ScUnit under the target object, inactive ones included, is destroyed.
 */
using Union.Common;
using Union.Scatter;
using UnityEngine;

namespace Union.Session
{
    [AddComponentMenu("Union/Session/Scatter")]
    public class SessionScatter : ScScatter
    {
        protected override void OnScatterUnitIsPlaced(ScUnit unit, ScUnit originalUnit)
        {
            base.OnScatterUnitIsPlaced(unit, originalUnit);
            var item = unit.GetComponent<SessionItem>();
            if (item == null)
            {
                return;
            }

            var itemSource = originalUnit.GetComponent<SessionItem>();
            if (itemSource == null)
            {
                return;
            }

            if (!itemSource.IsPrefabOrSource)
            {
                return;
            }

            var go = item.gameObject;
            item = item.DestroyLoadableComponent();
            itemSource.CreateSlice(go);
        }

        protected override void OnScatterIsFinished()
        {
            base.OnScatterIsFinished();
            //remove scatter units in SessionItems created
            if (TargetObject != null)
            {
                var units = TargetObject.GetComponentsInChildren<ScUnit>(true);
                foreach (var unit in units)
                {
                    unit.DestroyLoadableComponent();
                }
            }
        }
    }
}
