using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The inventories of the pawn on the same object, in slot order.
/// </summary>
public class InventoryManager : MonoBehaviour
{
    public AssetPrefabInfo[] InventoryPrefabs;
    protected List<Inventory> _inventories = new List<Inventory>();
    private Pawn _pawn;

    public Pawn Pawn
    {
        get
        {
            if (_pawn == null)
            {
                _pawn = GetComponent<Pawn>();
            }
            return _pawn;
        }
    }

    public Inventory[] Inventories
    {
        get { return _inventories.ToArray(); }
    }

    public IEnumerable<Inventory> ActiveInventories
    {
        get { return _inventories.Where(inventory => inventory.IsActive); }
    }

    public Inventory ActiveInventory
    {
        get { return _inventories.FirstOrDefault(inventory => inventory.IsActive); }
    }

    /// <summary>
    /// Adds the inventory and makes it the only active one.
    /// </summary>
    public void AddInventory(Inventory inventory)
    {
        inventory.InventoryManager = this;
        _inventories.Add(inventory);
        inventory.Activate(true);
    }

    public void DestroyAllInventories()
    {
        foreach (var inventory in _inventories.Where(inventory => inventory != null))
        {
            Destroy(inventory.gameObject);
        }
        _inventories.Clear();
    }

    private void Start()
    {
        Initialize();
    }

    /// <summary>
    /// Creates the inventories of InventoryPrefabs, inactive, then lets the pawn activate them. A
    /// manager without prefabs does nothing.
    /// </summary>
    protected virtual void Initialize()
    {
        if (InventoryPrefabs == null || InventoryPrefabs.Length == 0)
        {
            return;
        }
        foreach (var inventoryPrefab in InventoryPrefabs)
        {
            var inventory = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>(inventoryPrefab).GetComponent<Inventory>();
            inventory.InventoryManager = this;
            inventory.gameObject.SetActive(false);
            _inventories.Add(inventory);
        }
        Pawn.InventoryInitialized();
    }
}
