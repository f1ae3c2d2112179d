/*
 * Inspector data for one mask page: title and subtitle key strings, an icon, its item slots and a
 * highlighted transform.
 */
using System.Collections.Generic;
using RALRENOR.Shop;
using UnityEngine;

namespace RALRENOR.Shop
{
    //@CTK Exclude Class
    public class MaskPageLayout : MonoBehaviour
    {
        public string PageTitleKey;
        public string PageSubTitleKey;
        public Sprite PageIcon;
        public List<BoSelecta> LocatorList;
        public Transform HighlightedItem;
    }
};
