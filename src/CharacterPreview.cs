/*
 * Menu preview actor for one playable character. It loops an idle animation and reskins body parts
 * with textures for the items the user profile lists for that character. BeginPlay first caches
 * each configured part renderer's original texture, then calls ConfigCharacterDisplay. That method
 * restores those defaults before applying purchased textures, so it can be called again when
 * purchases change.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UserProfile;

public class CharacterPreview : Actor
{
    public string CharacterCode;

    public string IdleAnimationName;
    private AnimationHelper _animationHelper;
    public float MustachScale;

    void Start()
    {
        BeginPlay();
    }
    
    // Update is called once per frame
    void Update()
    {
        InternalTick();
    }

    void OnDestroy()
    {
        EndPlay();
    }

    protected override void BeginPlay()
    {
        _animationHelper = gameObject.AddComponent<AnimationHelper>();
        base.BeginPlay();
        if (!string.IsNullOrEmpty(IdleAnimationName))
        {
            _animationHelper.PlayAnimation(IdleAnimationName, true);
        }

        // The cache must be filled first, because ConfigCharacterDisplay iterates
        // _defaultTextures.
        CacheDefaultPartTextures();
        ConfigCharacterDisplay();
    }

    private Dictionary<Renderer , Texture> _defaultTextures;

    void CacheDefaultPartTextures()
    {
        // First() throws if no playable character has this CharacterCode.
        var infoPartConfig = InfoResolver.ThugInfo.PlayableCharacters.First(info => info.Code == CharacterCode);
        _defaultTextures = new Dictionary<Renderer, Texture>();
        foreach (var displayConfigPart in infoPartConfig.CharacterDisplayConfig.Parts)
        {
            foreach (var transformName in displayConfigPart.Transforms)
            {
                var childTransform = transform.FindChildStartWithRecursive(transformName);
                var renderer = childTransform.GetComponent<Renderer>();
                if (renderer == null)
                {
                    continue;
                }
                // Parts without a Renderer are skipped. A transform listed twice keeps the texture
                // from its last visit.
                _defaultTextures[renderer] = renderer.material.mainTexture;
            }
        }
    }

    public void ConfigCharacterDisplay()
    {
        foreach (var defaultTexture in _defaultTextures)
        {
            // Restoring defaults first means an item no longer listed does not leave its texture
            // behind.
            defaultTexture.Key.material.mainTexture = defaultTexture.Value;
        }
        var userProfileService = ServiceLocator.Resolve<IUserProfileService>();
        var characterConfig =
            userProfileService.ResolveCharactersConfig().FirstOrDefault(config => config.CharacterCode == CharacterCode);
        var musStachTransform = transform.FindChildStartWithRecursive("kotsi_mustache|");
        var infoPartConfig = InfoResolver.ThugInfo.PlayableCharacters.First(info => info.Code == CharacterCode);
        // With no saved config for this character, the parts keep their default textures.
        if (characterConfig == null)
        {
            return;
        }
        var customPurchasableItems =
            InfoResolver.ThugInfo.PurchasableItemConfig.CustomPurchasableItems.ToDictionary(item => item.Id);
        // Purchased ids that are not custom items, such as non-cosmetic purchases, are ignored
        // here.
        var filterd = characterConfig.PurchasableIds.Where(l => customPurchasableItems.ContainsKey(l));
        foreach (var purchasedItemId in filterd)
        {
            var characterPartConfig = customPurchasableItems[purchasedItemId].CharacterPartConfig;
            // First() throws if the item names a part that the character's display config lacks.
            var displayPart =
                infoPartConfig.CharacterDisplayConfig.Parts.First(part => part.Name == characterPartConfig.PartName);
            // Textures pair with transforms by index; for example, Transforms ["a","b"] with Parts
            // ["t1","t2"] put t1 on a and t2 on b. Parts must be at least as long as Transforms.
            for (var i = 0; i < displayPart.Transforms.Length; i++)
            {
                var childTransform = transform.FindChildStartWithRecursive(displayPart.Transforms[i]);
                var renderer = childTransform.GetComponent<Renderer>();
                if (renderer == null)
                {
                    continue;
                }
                renderer.material.mainTexture = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<Texture>(characterPartConfig.Parts[i]);
            }
        }
    }

    /// <summary>
    /// Empty override: the preview does no per-frame work of its own.
    /// </summary>
    protected override void Tick()
    {
    }
}
