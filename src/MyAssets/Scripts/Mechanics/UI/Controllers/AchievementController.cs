/*
 * Shows the player's achievements one category at a time in a fixed set of reusable rows. Start
 * obtains a stat query. Update polls that query each frame until its stats are ready, then fetches
 * every supported achievement once, builds two parallel lists grouped by category, and counts the
 * entries in each category. The Next and Previous buttons move the current category, and each move
 * refills the rows from that category's slice and updates the page label. Back raises
 * BackButtonPressed.
 */
using System.Collections.Generic;
using TMPro;
using RALRENOR.Achievement;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
    public class AchievementController : PagedListController
    {
        /// <summary>
        /// Cast to int, each member is the key used by the base handler table.
        /// </summary>
        public enum Event
        {
            BackButtonPressed
        }

        public RectTransform ContentContainer = null;

        public Button NextCategory = null;
        public Button PreviousCategory = null;

        public Button BackButton = null;

        public TextMeshProUGUI CategoryText = null;

        public AchievementIcons AchievementIcons = null;

        /// <summary>
        /// Parallel to m_achievementPresentationInfos: the same index holds the same achievement,
        /// and both lists are ordered by category.
        /// </summary>
        private List<AchievementPresentationData> m_achievementPresentationData = null;
        private List<AchievementPresentationInfo> m_achievementPresentationInfos = null;

        /// <summary>
        /// Entry counts indexed by category cast to int, built by _fetchAchievements and read by
        /// the category buttons and by _resetAchievementList.
        /// </summary>
        private List<int> m_categoryCounts = null;
        private int m_currentCategory = 0;
        /// <summary>
        /// How many rows the last refill showed, so the next refill knows which rows to hide.
        /// </summary>
        private int m_currentCount = 0;

        /// <summary>
        /// Set once the fetch finishes, which stops Update from polling and fetching again.
        /// </summary>
        private bool m_hasFetchedData = false;

        private IStatQuery m_statQuery = null;

        public override void Awake()
        {
            base.Awake();

            m_currentCategory = 0;
            m_currentCount = 0;

            if( NextCategory ) {
                NextCategory.onClick.AddListener( _incrementCategory );
            }

            if( PreviousCategory ) {
                PreviousCategory.onClick.AddListener( _decrementCategory );
            }
            PreviousCategory.interactable = false;

            m_hasFetchedData = false;

            if( BackButton != null ) {
                BackButton.onClick.AddListener( OnBackPressed );
            }
        }

        public void Start()
        {
            m_statQuery = AchievementManager.Instance.GetStats();
        }

        public override void Update()
        {
            if( m_hasFetchedData ) {
                return;
            }

            if( m_statQuery.IsStatsReady() ) {
                _fetchAchievements();
            }
        }

        protected override void _updateItemsPerPage()
        {
            // Rows are written by index from 0, so one category can show at most ItemsPerPage
            // entries.
            for( int i = 0; i < ItemsPerPage; i++ ) {
                AchievementInfoController info = Instantiate( InfoPrefab, ContentContainer ).GetComponent<AchievementInfoController>();

                m_infoControllers.Add( info );
            }
        }

        private void _incrementCategory()
        {
            m_currentCategory++;
            // Next stays usable while a higher category exists: with 6 categories it turns off at
            // index 5. Previous turns on for any index above 0.
            NextCategory.interactable = m_currentCategory < m_categoryCounts.Count - 1;
            PreviousCategory.interactable = m_currentCategory > 0;

            _resetAchievementList();
            _updatePageNum();

            ScrollbarIncrementer.Reset();
        }

        private void _decrementCategory()
        {
            m_currentCategory--;
            PreviousCategory.interactable = m_currentCategory > 0;
            NextCategory.interactable = m_currentCategory < m_categoryCounts.Count - 1;

            _resetAchievementList();
            _updatePageNum();

            ScrollbarIncrementer.Reset();
        }

        private void _resetAchievementList()
        {
            int count = m_categoryCounts[m_currentCategory];

            ScrollbarIncrementer.CurrentNumElements = count;
            ScrollbarIncrementer.SetupStep();

            // When the new category has fewer entries than the last one, the surplus rows are
            // hidden. With 5 rows shown before and 3 now, rows 2 to 4 are hidden, and row 2 is
            // shown again below.
            if( count < m_currentCount ) {
                for( int i = count == 0 ? 0 : count - 1; i < m_currentCount; i++ ) {
                    m_infoControllers[i].gameObject.SetActive( false );
                }
            }

            // The slice starts after every entry of the earlier categories. With counts 3, 5, ...
            // and category 1, the offset is 3, so the rows show entries 3 to 7.
            int currentOffset = 0;
            for( int i = 0; i < m_currentCategory; i++ ) {
                currentOffset += m_categoryCounts[i];
            }

            for( int i = 0; i < count; i++ ) {
                m_infoControllers[i].gameObject.SetActive( true );

                var perf = m_achievementPresentationData[i + currentOffset];

                var info = m_achievementPresentationInfos[i + currentOffset];

                (m_infoControllers[i] as AchievementInfoController).SetDescription( info.DescLocId );
                (m_infoControllers[i] as AchievementInfoController).SetTitle( info.NameLocId );
                (m_infoControllers[i] as AchievementInfoController).SetProgress( perf.Progress, perf.MaxProgress, perf.IsAchieved );

                // An achievement with no entry in AchievementIcons keeps the row's previous
                // sprite.
                if( AchievementIcons.AchievementIcon.TryGetValue( perf.AchievementId, out AchievementIcons.AchievementIconPair icon ) ) {
                    ( m_infoControllers[i] as AchievementInfoController ).SetIcon( icon );
                }
            }

            m_currentCount = count;
        }

        private void _fetchAchievements()
        {
            ICollection<EAchievementId> achIds = m_statQuery.GetSupportedAchievements();

            m_achievementPresentationData = new List<AchievementPresentationData>( achIds.Count );
            m_achievementPresentationInfos = new List<AchievementPresentationInfo>( achIds.Count );

            // 6 categories, currently
            int categoryNumber = 6;
            // One zero counter for each category, so every category cast to int must lie between 0
            // and 5.
            m_categoryCounts = new List<int>( categoryNumber );
            for( int i = 0; i < categoryNumber; i++ ) {
                m_categoryCounts.Add( 0 );
            }

            foreach( EAchievementId id in achIds ) {
                var info = AchievementPresentationInfo.GetFor( id );
                var category = ( int )info.Category;

                var data = m_statQuery.GetPresentationData( id );
                // Achievements without presentation data are neither counted nor listed.
                if( data == null ) {
                    continue;
                }

                // tally the counts per category
                m_categoryCounts[category]++;

                // keep both lists sorted by category
                if( m_achievementPresentationData.Count == 0 ) {
                    if( data != null ) {
                        m_achievementPresentationData.Add( data );
                    }

                    if( info != null ) {
                        m_achievementPresentationInfos.Add( info );
                    }
                } else {
                    // The new entry goes before the first entry of a strictly higher category, or
                    // at the end otherwise, so entries in the same category keep their fetch
                    // order. With categories 0, 0, 2 a new 1 lands at index 2, and a new 2 is
                    // appended. Setting i to Count ends the scan.
                    for( int i = 0; i < m_achievementPresentationInfos.Count; i++ ) {
                        if( ( int )m_achievementPresentationInfos[i].Category > ( int )info.Category ) {
                            if( data != null ) {
                                m_achievementPresentationData.Insert( i, data );
                            }

                            if( info != null ) {
                                m_achievementPresentationInfos.Insert( i, info );
                            }

                            i = m_achievementPresentationInfos.Count;
                        } else if( i == m_achievementPresentationInfos.Count - 1 ) {
                            if( data != null ) {
                                m_achievementPresentationData.Add( data );
                            }

                            if( info != null ) {
                                m_achievementPresentationInfos.Add( info );
                            }

                            i = m_achievementPresentationInfos.Count;
                        }
                    }
                }
            }

            // force-initialize the UI
            _updatePageNum();
            // This runs only after the counts exist, because both the label and the refill read
            // m_categoryCounts.
            _resetAchievementList();

            m_hasFetchedData = true;
        }

        public override void OnBackPressed()
        {
            _triggerHandlerIfPresent( ( int )Event.BackButtonPressed );
        }

        public void AddEventHandler(Event evt, System.Action<Controller> handler )
        {
            _addEventHandler( ( int )evt, handler );
        }

        private void _updatePageNum()
        {

            // The label receives the one-based category under key "0" and the category total under
            // key "1", so the first of 6 categories passes 1 and 6.
            CategoryText.SetLocTerm( "MNU_Page"
                , "0"
                , m_currentCategory + 1
                , "1"
                , m_categoryCounts.Count );
        }

        private void _addIntoSortedList()
        {
        }
    }
}
