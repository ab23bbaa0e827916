/*
 * Inventory manager for this boss. It loads each inventory prefab and keeps only those whose
 * attachment entry lists the pawn's character code. Each kept inventory is parented, inactive, to
 * the named bone. Indices in _inventories follow InventoryPrefabs order with unmatched entries
 * skipped. The pawn's slot 0 and slot 1 reads depend on that order.
 */
using System.Linq;
using UnityEngine;

public class SibilYekotiInventoryManager : InventoryManager
{
    // Use this for initialization
    void Start () {
        Initialize();
    }
    
    protected override void Initialize()
    {
        if (InventoryPrefabs != null)
        {
            foreach (var inventoryPrefab in InventoryPrefabs)
            {
                var inventoryGameObject = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>(inventoryPrefab);
                var inventory = inventoryGameObject.GetComponent<Inventory>();
                inventory.InventoryManager = this;
                var pawnWeaponAttachment = inventory.PawnWeaponAttachments.FirstOrDefault(attachment => attachment.PawnCodeNames.Contains(Pawn.Cast<BasePawn>().CharacterInfo.Code));
                // Inventories with no matching attachment are loaded but not added.
                if (pawnWeaponAttachment != null)
                {
                    var bone = Pawn.transform.FindChildStartWithRecursive(pawnWeaponAttachment.AttachmentBone);
                    inventoryGameObject.transform.parent = bone;
                    inventoryGameObject.SetActive(false);
                    _inventories.Add(inventory);
                }
            }
        }
        // The pawn is notified even when InventoryPrefabs is null.
        Pawn.InventoryInitialized();
    }

	// Update is called once per frame
	void Update () {
	}
}
