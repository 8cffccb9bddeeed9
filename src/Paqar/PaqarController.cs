/*
 * Drives the Paqar boss through its lifecycle, with its attack and totem parts sharing one
 * context. Init builds that context from the provider and hands it to both parts, so every later
 * call depends on Init having run. Each turn end prepares the attack and then the totems, and each
 * turn start performs them in the same order. Prepare shows the boss, plays its arrival sound and
 * intro, pauses ticking for the announcement, then spawns the first totems. The turn offset lives
 * in the context's saveable data, which Save and Restore carry in BossData.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Bosses.Annoncement;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.Paqar
{
  [CreateAssetMenu(fileName = "PaqarController", menuName = "MetalSlug/Bosses/Paqar/PaqarController")]
  internal class PaqarController : BaseBossController
  {
    [SerializeField] private float _delayBeforePlay = .5f;
    [SerializeField] private BossModuleSheet _mainModule;
    [SerializeField] private BossContextProvider _contextProvider;
    [SerializeField] private Vector2 _cameraOffset;
    [SerializeField] private AudioEvent _arrivalSfx;
    [SerializeField] private BossAnnoncementsReference _annoncementReference;
    [SerializeField] private int _playIntroAnnoncementAtFrame;
    [SerializeField] private PaqarAttack _attack;
    [SerializeField] private PaqarTotems _totems;
    private PaqarContext Context { get; set; }
    public int Turn => Context.Turn;

    public PaqarAttack Attack => _attack;
    public PaqarTotems Totems => _totems;

    internal override IEnumerator Init(TacticMapGraph tacticMap, TacticMapRoom room, BossInstance boss)
    {
      var paqar = boss as PaqarInstance;
      Context = _contextProvider.GetContext<PaqarContext, PaqarInstance, PaqarController, PaqarData>(paqar, this, _mainModule);
      _attack.Context = Context;
      _totems.Context = Context;

      // The context refers back to the same totems object that the controller drives.
      Context.Totems = _totems;
      _totems.Init();

      boss.SetDirection(EDirection.Left);
      boss.Hide();
      paqar.View.CancelLoop();
      paqar.View.ClearAll();
      boss.ResetNodes(tacticMap);
      yield break;
    }

    internal override IEnumerator Restore(TacticMapGraph tacticMap, BossInstance boss, BossData data)
    {
      // Saveable data is put back before the totems restore.
      Context.saveableData = data.paqar;
      yield return _totems.Restore();
    }


    internal override IEnumerator Prepare()
    {
      Context.instance.Show();

      var audio = Context.PlayCurrentPosition(_arrivalSfx);
      // The intro runs as its own coroutine, so it keeps playing while this routine waits frames
      // and shows the announcement; it is awaited further down.
      var anim = CoroutineHelper.StartCoroutine(Context.PlayAnim("intro", "idle"));

      yield return Tick.WaitForFrames(_playIntroAnnoncementAtFrame);
      // Tick and the arrival sound stay paused until the announcement has finished playing.
      Tick.Pause(true);
      audio?.Pause();
      yield return _annoncementReference.SafeGetObject().Play(Context.instance.Sheet);
      Tick.Pause(false);
      audio?.Resume();

      yield return anim;

      yield return _totems.InitialSpawn();
    }

    internal override IEnumerator Turn0()
    {
      // The first turn only prepares; null is passed because TurnEnd uses neither argument.
      return TurnEnd(null, null);
    }

    internal override IEnumerator TurnStart(TacticMapGraph tacticMap, BossInstance boss)
    {
      yield return _attack.Perform();
      yield return _totems.Perform();
    }

    internal override IEnumerator TurnEnd(TacticMapGraph tacticMap, BossInstance boss)
    {
      yield return _attack.Prepare();
      yield return _totems.Prepare();
    }

    internal override BossData Save(TacticMapGraph tacticMap, BossInstance boss, BossData bossData = default)
    {
      // The totems save first, and the context's saveable data is copied into BossData afterwards.
      _totems.Save();
      return new BossData(boss) { paqar = Context.saveableData };
    }

    internal IEnumerator Focus()
    {
      yield return Context.flow.FocusBoss(_cameraOffset);
      yield return new RentetorWaitForSeconds(_delayBeforePlay);
    }

    internal IEnumerator ForceTurn()
    {
      yield return TurnStart(Context.Graph, Context.instance);
      yield return TurnEnd(Context.Graph, Context.instance);
      // The flow's own turn count does not move for a forced turn, so the offset keeps Turn in
      // step.
      Context.saveableData.turnOffset++;
    }
  }
}
