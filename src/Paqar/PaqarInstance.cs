/*
 * Paqar's boss instance adds jump, crush-landing and death animations to BossInstance. Crush
 * places the boss ten units above the target's elevated position, makes the target its node and
 * rebuilds its node cache from the graph before playing the impact animation.
 */
using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;

namespace Rentetor.MetalSlug.Bosses.Paqar
{
    public class PaqarInstance : BossInstance
    {
        public BossInstanceView View => _view;

        public IEnumerator Elevate(float speed)
        {
            View.CancelLoop();
            yield return PlayAnim("jump");
        }

        public IEnumerator Crush(TacticMapGraph graph, Node target, float speed)
        {
            transform.SetPosition(target.ElevatedPosition.AddY(10));
            SetNode(target);
            ClearNodesCache();
            SetupNodes(graph);
            yield return PlayAnim("impact", "idle");
        }

        public override IEnumerator PlayDeath()
        {
            DeathSfx();
            yield return PlayAnim("death", "deathLoop");
        }
    }
}
