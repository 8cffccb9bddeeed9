using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.BigShiee
{
	class RoomDropUi : NodeRangeUIView
	{
		[SerializeField]
		BigShieeController _bigShiee;
		[SerializeField]
		AnimSprite _anim;
		[SerializeField]
		AnimSprite _numberAnim;
		[SerializeField]
		IntTarget _number;

		protected override void SetUp(NodeRange instance)
		{
			if (_anim == null) {
				#if UNITY_EDITOR
				Debug.LogWarning(gameObject.name+" doesn't have anim.");
				#endif
				return;
				}
			if (_bigShiee.RoomSpawner.TryGetRoomDrop(instance, out var roomDrop))
			{
				_number.SafeSetValueIfChange(roomDrop);
				_anim.ResetAnim();
				_numberAnim.ResetAnim();
			}
		}
	}
}
