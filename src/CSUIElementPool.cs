/*
 * Recycles clones of object_base so UI elements are reused rather than created each time.
 * GetObject hands out the last idle clone and records it in used_object. Release accepts only
 * objects this pool handed out, then reparents them, makes them idle and deactivates them.
 */
using UnityEngine;
using System.Collections.Generic;

public class CSUIElementPool : MonoBehaviour
{
    public GameObject               object_base = null;
    public string                   pool_id = string.Empty;

    [SerializeField]
    protected List<GameObject>      object_pools = new List<GameObject>(200); // serialize만 하면 inspector view로 볼 수 있다.
    protected HashSet<GameObject>   used_object = new HashSet<GameObject>();
    public int                      amount_of_pools = 200;

    protected void AddObject(int idx)
    {
        GameObject go = UtilFunctions.MakeClone(object_base, false);
        go.name = string.Format("{0}_{1:D3}", object_base.name.ToString(), idx);
        go.SetActive(false);
        go.transform.parent = this.gameObject.transform;
        object_pools.Add(go);
    }

    public GameObject GetObject()
    {
        // An empty idle list gets one new clone, and amount_of_pools grows so names keep counting:
        // from 200 the next clone is object_base's name plus _200, then _201.
        if (object_pools.Count == 0) {
            AddObject(amount_of_pools);
            amount_of_pools++;
        }

        GameObject new_object = object_pools[object_pools.Count - 1];
        used_object.Add(new_object);
        object_pools.Remove(new_object);
        return new_object;
    }

    public void Release(GameObject go)
    {
        if (used_object.Contains(go) == false) {
            Debug.LogError("[]" + go.name + " is not my object");
            return;
        }

        go.transform.parent = this.transform;
        used_object.Remove(go);
        object_pools.Add(go);

        go.SetActive(false);
    }
}
