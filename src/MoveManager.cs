/*
 * Steers each registered PlayerController every physics step around the other registered movers,
 * and clamps positions against circular blocking areas and a circular ground boundary. FixedUpdate
 * walks moveActors. For each actor, UpdateActor uses up the distance it has built up, picks a
 * direction, passes the new position to LimitMove and turns the actor toward that direction. To
 * pick a direction, GetNearestCollider finds the closest mover crossing the straight segment to
 * the destination. GetOutsideDir then swings the segment onto a tangent of that mover's avoidance
 * circle, and the search repeats until the segment is clear. Handled colliders are nulled out of a
 * shared scratch list, so each one is considered at most once per search.
 */
using UnityEngine;
using System.Collections.Generic;

public class MoveManager : MonoBehaviour
{
    class MoverInfo
    {
        public PlayerController mover;
        public Vector3      last_direction = Vector3.zero;

        public float        move_cooltime;
        public MoverInfo    last_collider;

        public bool         bDecidedDirection;

        public MoverInfo(PlayerController Mover)
        {
            mover = Mover;
            move_cooltime = 0f;
            // Unity's bool conversion on objects makes a null or destroyed mover fall back to
            // world forward.
            last_direction = mover ? mover.transform.forward : Vector3.forward;
        }
    }

    //======================================================

    [System.Serializable]
    public struct BlockInfo {
        public Vector3                  center;
        public float                    radius;
        public bool                     bRect;
        public List<BlockRect>	        listRect;
    }
    [System.Serializable]
    public struct BlockRect
    {
        public eBlockRectLimit          eLimit;
        public float                    limitValue;
    }
    public enum                         eBlockRectLimit {
        UP,
        DOWN,
        LEFT,
        RIGHT
    }
    /// <summary>
    /// LimitPosition pushes points out of the circular entries (bRect false) and leaves rectangular
    /// entries untouched.
    /// </summary>
    public BlockInfo[]                  BlockInfos;

    //======================================================
    
    private Battle                      battleScript;

    /// <summary>
    /// Keyed by the controller itself, and registering twice keeps the first MoverInfo. Adding or
    /// removing entries while FixedUpdate is enumerating the dictionary throws
    /// InvalidOperationException, so registration changes have to happen outside that loop.
    /// </summary>
    private Dictionary<PlayerController, MoverInfo > moveActors = new Dictionary<PlayerController, MoverInfo>();
    /// <summary>
    /// Scratch lists are cleared before each use, and GetNearestCollider nulls their entries in
    /// place, so their contents only mean something within one call.
    /// </summary>
    private List<MoverInfo>             tempMovers = new List<MoverInfo>(1000);
	private List<Vector3>               temp_l_path = new List<Vector3>(1000);
	private List<Vector3>               temp_r_path = new List<Vector3>(1000);

    private List<MoverInfo>             tempMoverInfos = new List<MoverInfo>(1000);

    public void RegistMoveActor(PlayerController actor)
    {
        if (moveActors.ContainsKey(actor) == false)
        {
            moveActors.Add(actor, new MoverInfo(actor));
        }
    }

    public void UnRegistMoveActor(PlayerController actor)
    {
        if (moveActors.ContainsKey(actor))
        {
            moveActors.Remove(actor);
        }
    }

    private void Start()
    {
        battleScript = UtilFunctions.GetBattleScript();
    }
    private void FixedUpdate()
    {
        int idx = 0;
        foreach (KeyValuePair<PlayerController, MoverInfo >  elem in moveActors)
        {
            UpdateActor(idx, elem.Value);
            idx++;
        }
    }

    public bool IsReachedDestination(PlayerController actor)
    {
        return false;
    }

    private void UpdateActor(int idx, MoverInfo mover)
    {
        PlayerController PC = mover.mover;
        if (PC == null)
            return;

        if(PC.ManualDeltaPositionMode)
        {
            return;
        }

        Vector3 move_direction = Vector3.zero;

        // The distance is consumed and reset before the dead and move-state checks, so distance
        // built up while dead or idle is thrown away. Manual mode returns earlier and leaves it
        // building up.
        float move_dist = PC.MoveAccumulate;
        PC.MoveAccumulate = 0f;

        if (PC.IsDead == true)
        {
            return;
        }

        if (PC.bMoveState == false)
        {
            return;
        }


        Vector3 start = PC.LandPosition;
        Vector3 end = PC.moveTargetPos;
        // Normalizing a zero-length vector gives zero, so an actor already at its target point
        // gets neither movement nor rotation.
        move_direction = (end - start).normalized;

        // Forced moves skip avoidance and head straight at the target point.
        if (PC.ForceMoveState == false)
        {
            // Avoidance runs only when chasing a target object or when farther from the
            // destination than the actor's own radius. Otherwise the straight direction is kept.
            if (PC.moveTarget || (end - start).magnitude > PC.move_radius )
            {
                tempMovers.Clear();

                foreach (KeyValuePair<PlayerController, MoverInfo>  elem in moveActors)
                {
                    if (elem.Value.mover == null)
                        continue;

                    // The object being chased is never treated as an obstacle.
                    if (mover.mover.moveTarget == elem.Value.mover.gameObject) {
                        continue;
                    }

					// With no target object, movers whose circle overlaps the destination circle
					// are not treated as obstacles.
					if(null == PC.moveTarget && CheckObstacle(end, PC.move_radius, elem.Value.mover.LandPosition, elem.Value.mover.move_radius))
						continue;

                    tempMovers.Add(elem.Value);
                }

                MoverInfo last_collider = null;
                move_direction = FindMoveDirection(PC, start, end, tempMovers, out last_collider);
            }
        }

        Vector3 newPosition = PC.LandPosition + move_direction * move_dist;

        Debug.DrawLine(PC.LandPosition, PC.LandPosition + move_direction * 2.0f);

        PC.LimitMove(newPosition);

        if (move_direction.magnitude > 0f)
        {
            const float _MAGIC_K = 0.1f;
            // The turn factor is scaled to a 60 Hz step. With a 0.02 s fixed step it is 0.1 × 1.2
            // = 0.12 of the remaining rotation per step.
            float aRotSpeed = _MAGIC_K * (Time.fixedDeltaTime / 0.016666668f);
            PC.transform.rotation = Quaternion.Slerp(PC.transform.rotation, Quaternion.LookRotation(move_direction), aRotSpeed);

            mover.last_direction = PC.transform.forward;
        }
    }

    void DrawLines(List<Vector3> list_of_path, Color color)
    {
        for(int i=0; i< list_of_path.Count -1; i++)
        {
            Debug.DrawLine(list_of_path[i], list_of_path[i+1], color);
        }
    }

    float GetPathLength(List<Vector3> list_of_path, bool bDrawDebugLine = false) {

        float result = 0f;

        for(int i=0; i<list_of_path.Count-1; i++)
        {
            result += (list_of_path[i] - list_of_path[i + 1]).magnitude;

            if(bDrawDebugLine)
                Debug.DrawLine(list_of_path[i], list_of_path[i + 1], Color.red);
        }

        return result;
    }

    /// <summary>
    /// Recursive search. Each level removes the nearest blocker of the current segment, rotates the
    /// segment onto a tangent of that blocker's avoidance circle and tests again, until no blocker
    /// remains.
    /// </summary>
    Vector3 FindMoveDirection(PlayerController PC, Vector3 start, Vector3 end, List<MoverInfo> movers, out MoverInfo last_collider, bool bLeft = true)
    {
        int index = GetNearestCollider(PC, start, end, movers);

        if(index != -1) {
            
            MoverInfo BlockMover = movers[index];
            // Nulling the slot guarantees termination, because recursion depth is at most one
            // level per list entry.
            movers[index] = null;

            PlayerController collider = BlockMover.mover;

            float avoid_dist = PC.move_radius + collider.move_radius;

            Vector3 l_line, r_line;
            Vector3 dir = GetOutsideDir(start, end, collider.LandPosition, avoid_dist, out l_line, out r_line);

            Vector3 group_direction = PC.transform.forward;

            if (PC.IsPlayingSkill == true)
            {
                // During a skill the tangent is blended with the current facing instead of being
                // used as is.
                dir = (dir + group_direction).normalized;
            }
            else
            {
                float dot = Vector3.Dot(group_direction, dir);

                // A tangent more than 60° away from the facing (dot below 0.5) is replaced by
                // whichever of the two tangents is closer to the facing.
                if (0.5f > dot)
                {
                    if (Vector3.Dot(group_direction, l_line) > Vector3.Dot(group_direction, r_line))
                    {
                        dir = l_line;
                    }
                    else
                    {
                        dir = r_line;
                    }
                }
            }

            last_collider = BlockMover;

            float dist = (end - start).magnitude;
            // The rotated segment keeps the original length, so the next intersection test reaches
            // just as far.
            end = start + dir * dist;

            MoverInfo BlockMover2 = null;

            Vector3 result = FindMoveDirection(PC, start, end, movers, out BlockMover2, bLeft);

            // last_collider reports the deepest blocker handled in the chain.
            if (BlockMover2 != null)
            {
                last_collider = BlockMover2;
            }

			return result;
        }

        last_collider = null;
        // With no blocker left, this is the direction of the current segment, which may already
        // have been rotated.
        return (end - start).normalized;
    }

    //반경 내의 충돌체 중에 가장 가까운 대상의 인덱스
    int GetNearestCollider(PlayerController PC, Vector3 start, Vector3 end, List<MoverInfo> movers)
    {
        // Returns the index of the crossing mover with the smallest exit distance, or -1. It also
        // nulls entries it rules out permanently, which changes the caller's list.
        float min_dist = float.MaxValue;
        int result_index = -1;

        for (int i = 0; i < movers.Count; i++)
        {
            MoverInfo info = movers[i];
            if (info == null)
                continue;

            PlayerController target = info.mover;

            if (target == null)
                continue;

            if (PC.moveTarget != null)
                if (PC.moveTarget.gameObject == target.gameObject)
                    continue;

            if (target.IsDead)
                continue;

			if(target == PC)
				continue;

            float avoid_dist = PC.move_radius + target.move_radius;

            bool bOberlaped = CheckObstacle(PC.LandPosition, PC.move_radius, target.LandPosition, target.move_radius);
            if (bOberlaped)
            {
                //두명의 진행 방향
                float dot = Vector3.Dot(PC.transform.forward, (target.LandPosition - PC.LandPosition).normalized);

                // A mover already overlapping this one is dropped unless this one is chasing a
                // target, is not in a skill and has the mover ahead of it (dot above 0).
                if (PC.moveTarget == null || PC.IsPlayingSkill == true || dot <= 0f) {
                    movers[i] = null;
                    continue;
                }
            }

            float dist = 0f;
            bool bIntersect = GetDistIntersectMover(start, end, target.LandPosition, avoid_dist, out dist);

            if (bIntersect)
            {
                // A moving mover is dropped when its destination lies farther than the combined
                // radii from this one's destination, so only movers heading to about the same spot
                // can block.
                if(target.bMoveState == true)
                {
                    float distance = Vector3.Distance(target.moveTargetPos, PC.moveTargetPos);
                    if(distance > avoid_dist)
                    {
                        movers[i] = null;
                        continue;
                    }
                }

                if (min_dist > dist)
                {
                    result_index = i;
                    min_dist = dist;
                }
            }
        }

        return result_index;
    }

    /// <summary>
    /// Returns a direction tangent to the circle of the given radius around center, seen from
    /// start, with a 1° margin. It picks the tangent on the side of the end direction and outputs
    /// both tangents.
    /// </summary>
    Vector3 GetOutsideDir(Vector3 start, Vector3 end, Vector3 center, float radius, out Vector3 l_line, out Vector3 r_line)
    {
        Vector3 result;

        Vector3 to_center = Vector3.Normalize(center - start);
        Vector3 to_end = Vector3.Normalize(end - start);

        float dist = Vector3.Distance(center, start);

        // Example: radius 1 at distance 2 gives asin(0.5) = 30°, so l_line is 31° from to_center.
        // Inside the circle the ratio is clamped, giving 90°.
        float radian = Mathf.Asin( Mathf.Min(1.0f, radius / dist) );
        float angle = radian / Mathf.PI * 180.0f;

        l_line = Quaternion.AngleAxis(angle + 1f, Vector3.up) * to_center;
        result = l_line;

        float l_angle = Mathf.Acos(Vector3.Dot(l_line, to_center));

        // r_line mirrors l_line across to_center by rotating it back through twice its angle, so
        // it sits at −31° in the example.
        r_line = Quaternion.AngleAxis((l_angle / Mathf.PI * 180.0f * 2.0f) * -1.0f, Vector3.up) * l_line;

        float l_from_end_angle = Mathf.Acos(Vector3.Dot(result, to_end));

        // If the end direction is farther from l_line than to_center is, it lies on the r side.
        if (l_from_end_angle > l_angle)
        {
            result = r_line;
        }

        return result;
    }

    /// <summary>
    /// On a hit, out_dist is the segment length times the larger root, which is the exit point of
    /// the circle. Otherwise it is float.MaxValue.
    /// </summary>
    bool GetDistIntersectMover(Vector3 start, Vector3 end, Vector3 center, float radius, out float out_dist)
    {
        float t1, t2;
        bool result = CheckIntersectLineCircle(start, end, center, radius, out t1, out t2);

        out_dist = float.MaxValue;
        
        if (result)
        {
            // Example: start (0,0,0), end (10,0,0), center (5,0,0), radius 1 gives t1 = 0.4 and t2
            // = 0.6, so the distance is 6.
            float t = t1 > t2 ? t1 : t2;
            out_dist = (end - start).magnitude * t;
            return true;
        }

        return false;
    }

    bool CheckIntersectLineCircle(Vector3 start, Vector3 end, Vector3 center, float radius, out float out_t1, out float out_t2)
    {
        Vector3 d = end - start;
        Vector3 f = start - center;

        // Solves |start + t·d − center|² = radius² for t. For a zero-length segment a and b are 0,
        // so both roots become NaN and every range test below fails.
        float a = Vector3.Dot(d, d);
        float b = 2 * Vector3.Dot(f, d);
        float c = Vector3.Dot(f, f) - radius * radius;

        float discriminant = b * b - 4 * a * c;

        out_t1 = 0.0f;
        out_t2 = 0.0f;

        if(discriminant < 0)
        {
            return false;
        }
        else
        {
            discriminant = Mathf.Sqrt(discriminant);

            float t1 = (-b - discriminant) / (2 * a);
            float t2 = (-b + discriminant) / (2 * a);

            out_t1 = t1;
            out_t2 = t2;

            // Only roots within t ∈ [0,1] count, so circles that lie wholly beyond either end of
            // the segment are not hits.
            if (t1 >= 0 && t1 <= 1)
                return true;

            if (t2 >= 0 && t2 <= 1)
                return true;

            return false;
        }
    }

    /// <summary>
    /// Touching circles, where the distance equals the sum of the radii, count as overlapping.
    /// </summary>
    bool CheckObstacle(Vector3 center1, float radius1, Vector3 center2, float radius2)
	{
		float dist = Vector3.Distance (center1, center2);
		if (dist <= radius1 + radius2) {
			return true;
		}

		return false;
	}

    [System.Obsolete("Deprecated")]
    public bool GetDecisionLeft(PlayerController PC)
    {
        // Unregistered actors default to the left side.
        if (moveActors.ContainsKey(PC) == false)
            return true;

        temp_l_path.Clear();
        temp_r_path.Clear();

        MoverInfo mover = moveActors[PC];

        GetWayPoints(mover, PC.LandPosition, PC.moveTargetPos, temp_l_path, true);
        GetWayPoints(mover, PC.LandPosition, PC.moveTargetPos, temp_r_path, false);

        float l_length = GetPathLength(temp_l_path, PC.DrawDebugPath);
        float r_length = GetPathLength(temp_r_path, PC.DrawDebugPath);

        // Compares the total lengths of the left-only and right-only waypoint chains and favours
        // left when it is strictly shorter.
        return l_length < r_length ? true : false;
    }

    /// <summary>
    /// Builds a waypoint chain toward the mover's target point, always taking the left or always
    /// the right outside point.
    /// </summary>
    void GetWayPoints(MoverInfo info, Vector3 start, Vector3 end, List<Vector3> list_of_paths, bool bLeft, List<MoverInfo> movers = null)
    {
        if (movers == null)
        {
            tempMoverInfos.Clear();
            tempMoverInfos.AddRange(moveActors.Values);
            movers = tempMoverInfos;
        
            // Only the outermost call copies all movers and records the start. Recursive calls
            // share the same pruned list.
            list_of_paths.Add(start);
        }

        bool bCalc = false;

        // Each pass nulls one collider and redirects end to its outside point, until the current
        // segment is clear.
        while (true)
        {
            int index = GetNearestCollider(info.mover, start, end, movers);

            if (index == -1)
                break;

            PlayerController collider = movers[index].mover;

            movers[index] = null;

            float avoid_dist = info.mover.move_radius + collider.move_radius;

            Vector3 l_line, r_line;
            GetOutsidePoint(start, end, collider.LandPosition, avoid_dist, out l_line, out r_line);

            end = bLeft ? l_line : r_line;

            bCalc = true;
        }

        list_of_paths.Add(end);

        // After a detour, the chain continues from the reached point toward moveTargetPos.
        if (bCalc == false)
            return;

        start = end;
        end = info.mover.moveTargetPos;

        GetWayPoints(info, start, end, list_of_paths, bLeft, movers);
    }

    /// <summary>
    /// Same tangent construction as GetOutsideDir without the 1° margin. It returns points, not
    /// directions.
    /// </summary>
    public static void GetOutsidePoint(Vector3 start, Vector3 end, Vector3 center, float radius, out Vector3 l_line, out Vector3 r_line)
    {
        Vector3 to_center = Vector3.Normalize(center - start);

        float dist = Vector3.Distance(center, start);

        float radian = Mathf.Asin(Mathf.Min(1.0f, radius / dist));
        float angle = radian / Mathf.PI * 180.0f;

        l_line = Quaternion.AngleAxis(angle, Vector3.up) * to_center;

        float l_angle = Mathf.Acos(Vector3.Dot(l_line, to_center));
        r_line = Quaternion.AngleAxis((l_angle / Mathf.PI * 180.0f * 2.0f) * -1.0f, Vector3.up) * l_line;

        // Points lie dist + radius/2 along each tangent. Distance 2 and radius 1 give points 2.5
        // away at ±30°.
        l_line = start + l_line * (dist + radius * 0.5f);
        r_line = start + r_line * (dist + radius * 0.5f);
    }

    /// <summary>
    /// True when some registered mover, other than this actor and its registered chase target,
    /// blocks the straight segment to moveTargetPos.
    /// </summary>
    public bool IsNeedPath(PlayerController PC)
    {
		if(moveActors.ContainsKey(PC) == false)
		{
			return false;
		}

        if (PC.moveTarget != null)
        {
            if (moveActors.ContainsKey(PC.moveTarget.GetComponent<PlayerController>()) == false)
            {
                return false;
            }
        }

        MoverInfo myinfo = moveActors[PC];
        MoverInfo targetInfo = PC.moveTarget != null ? moveActors[PC.moveTarget.GetComponent<PlayerController>()] : null;

        tempMoverInfos.Clear();
        foreach (KeyValuePair<PlayerController, MoverInfo> elem in moveActors)
        {
            if (myinfo != elem.Value && targetInfo != elem.Value)
            {
                tempMoverInfos.Add(elem.Value);
            }
        }

        int index = GetNearestCollider(PC, PC.LandPosition, PC.moveTargetPos, tempMoverInfos);

        return index != -1;
    }

    /// <summary>
    /// Circular blocks push the point out to their rim, then the ground boundary clamps the point's
    /// length, measured from the origin, to GroundSize.
    /// </summary>
    public Vector3 LimitPosition(Vector3 position, bool includeCharacters = false)
    {
        if (BlockInfos != null)
        {
            for (int i = 0; i < BlockInfos.Length; i++)
            {
                BlockInfo info = BlockInfos[i];
                if (info.bRect == false)
                {
                    if (Vector3.Distance(info.center, position) < info.radius)
                    {
                        // The point is pushed out along the line from the center onto the block's
                        // edge. For example, center (0,0,0), radius 3 and position (1,0,0) give
                        // (3,0,0).
                        position = info.center + (position - info.center).normalized * info.radius;
                    }
                }
            }
        }

        if (battleScript)
            if (position.magnitude > battleScript.GroundSize)
            {
                position = position.normalized * battleScript.GroundSize;
            }

        if (includeCharacters)
        {
            Debug.LogException(new System.NotImplementedException());
        }

        return position;
    }
	// 공격자와 타겟의 위치를 넘겨받아서 이동방향으로 정리해줌
	public Vector3 LimitPosition(Vector3 _targetPos, Vector3 _attackerPos)
    {
        // Circular blocks are resolved along the attacker-to-target direction through
        // LimitBlock_Radius.
        Vector3 result = _targetPos;

        if (BlockInfos != null)
        {
            for (int i = 0; i < BlockInfos.Length; i++)
            {
                BlockInfo info = BlockInfos[i];

                if (info.bRect == false)
                {
                    if (Vector3.Distance(info.center, result) < info.radius)
                    {
						//막힌 반경 계산. 이동 방향에 대하여 계산
						result = LimitBlock_Radius (_attackerPos, result, info.center, info.radius, true);
                    }
                }
            }


			// BF에서 밀려난 경우
			result.y = 0.0f;
			// The ground clamp sits inside the BlockInfos null check, so it runs only when
			// BlockInfos is set, and only when the attacker stands inside the ground radius.
			bool bAttackerInBf = _attackerPos.magnitude < battleScript.GroundSize;
			bool bTargetInNoTflBf = result.magnitude >= battleScript.GroundSize;
			if( bAttackerInBf && bTargetInNoTflBf ) {
				Vector3 pos = result.normalized * battleScript.GroundSize;
				pos.y = result.y;
				result = pos;
			}


        }

        return result;
    }
	/// <summary>
	/// Each entry clamps one axis. DOWN raises z to at least the limit, UP lowers z to at most it,
	/// LEFT raises x and RIGHT lowers x. Entries apply in order, so a later entry on the same axis
	/// can override an earlier one.
	/// </summary>
	public Vector3 LimitBlock_Rect(Vector3 newPosition, BlockRect[] _listBlock)
	{
		for (int j = 0; j < _listBlock.Length; j++) 
		{
			if (_listBlock[j].eLimit == eBlockRectLimit.DOWN) // Need Z axis < _LimitValue
			{			
				if (newPosition.z < _listBlock[j].limitValue)
				{
					newPosition.z = _listBlock[j].limitValue;
				}
			}
			else if (_listBlock[j].eLimit == eBlockRectLimit.UP) // Need Z axis > _LimitValue
			{
				if (newPosition.z > _listBlock[j].limitValue)
				{
					newPosition.z = _listBlock[j].limitValue;
				}
			}
			if (_listBlock[j].eLimit == eBlockRectLimit.LEFT) // Need X axis < _LimitValue
			{			
				if (newPosition.x < _listBlock[j].limitValue)
				{
					newPosition.x = _listBlock[j].limitValue;
				}
			}
			else if (_listBlock[j].eLimit == eBlockRectLimit.RIGHT) // Need X axis > _LimitValue
			{
				if (newPosition.x > _listBlock[j].limitValue) 
				{
					newPosition.x = _listBlock[j].limitValue;
				}
			}
		}

		return newPosition;
	}

	/// <summary>
	/// Changes the position only when a move both gets closer to center and ends inside the radius.
	/// Outward moves, or moves that end outside, come back unchanged.
	/// </summary>
	public Vector3 LimitBlock_Radius(Vector3 oldPosition, Vector3 newPosition, Vector3 center, float radius, bool bDirection = false)
	{
		float oldDist = (oldPosition - center).magnitude;
		float newDist = (newPosition - center).magnitude;
		
		bool bGoToInner     = oldDist > newDist;
		bool bIntoCenter  = newDist < radius;

		// Example: center at the origin, radius 3, old (0,0,5), new (1,0,0). With bDirection the
		// result is the center plus 3 along (−1,0,5), about (−0.59,0,2.94). Without it the result
		// is (3,0,0).
		if (bGoToInner == true && bIntoCenter == true)
		{
			if (bDirection == true)
				newPosition = center + ((oldPosition - newPosition).normalized * radius);
			else
				newPosition = center + ((newPosition - center).normalized * radius);
		}

		return newPosition;
	}
}
