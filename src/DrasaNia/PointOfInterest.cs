/*
 * Map icon for one point of interest. Init records the id, and SetGraphics picks the icon texture
 * and tint for a category. Start wires the icon animator so that, once the icon has animated out,
 * the linked object is shown and this one is hidden. OnClick ignores clicks until a game is
 * running in a mode other than None and, during the tutorial, until the tutorial allows it. It
 * then opens this icon's popup or closes it.
 */
using System;
using SimpleJSON;
using UnityEngine;

namespace DrasaNia
{
    public class PointOfInterest : GameBehaviour
    {
        public PointOfInterestCategory Category
        {
            get { return this.category; }
            private set { this.category = value; }
        }

        /// <summary>
        /// Casts the category field to its enum number, and is separate from CategoryID below.
        /// </summary>
        public int CategroyID
        {
            get { return (int)this.Category; }
        }

        #region Exposed Fields

        //Popup Graphics and styles
        public GameObject PoiToToggle;
        public Texture2D PowerIcon;
        public Texture2D BankIcon;
        public Texture2D CoinsIcon;
        public Texture2D OtherIcon;
        public Color PowerColor;
        public Color BankColor;
        public Color CoinsColor;
        public Color OtherColor;
        public SetVertexColors colorSwapper;
        public Renderer IconRenderer;
        public PointOfInterestCategory category;

        //Hover
        public GameObject backgroundQuad;

        #endregion Exposed Fields

        #region Private fields

        private string pointOfInterestID;

        #endregion Private fields

        #region Properties

        /// <summary>
        /// Looked up with GetComponent on every read, and null when the object has no
        /// MapIconAnimator.
        /// </summary>
        public MapIconAnimator MapAnimator
        {
            get { return this.GetComponent<MapIconAnimator>(); }
        }

        public string PointOfInterestID
        {
            get { return this.pointOfInterestID; }
            private set { this.pointOfInterestID = value; }
        }

        /// <summary>
        /// Stored on its own: setting it does not change Category, and Category does not update it.
        /// </summary>
        public int CategoryID { get; set; }
        #endregion Properties

        #region Methods

        public void Start()
        {
            if (MapAnimator)
            {
                // This assignment replaces any callback already set on the animator.
                MapAnimator.OnAnimationOutDone = () =>
                {
                    if (PoiToToggle)
                        PoiToToggle.SetActive(true);
                    gameObject.SetActive(false);
                };
            }
        }

        public void Init(PointOfInterestData data)
        {
            // Only the id is kept here, and the category is not touched.
            PointOfInterestID = data.id;
        }

        /// <summary>
        /// Only changes the renderer texture and the vertex tint, and the category field stays as
        /// it was. A category outside the four listed leaves both unchanged.
        /// </summary>
        public void SetGraphics(PointOfInterestCategory category)
        {
            if (category == PointOfInterestCategory.Bank)
            {
                this.IconRenderer.material.mainTexture = this.BankIcon;
                this.colorSwapper.color = this.BankColor;
            }
            else if (category == PointOfInterestCategory.Energy)
            {
                this.IconRenderer.material.mainTexture = this.PowerIcon;
                this.colorSwapper.color = this.PowerColor;
            }
            else if (category == PointOfInterestCategory.Coins)
            {
                this.IconRenderer.material.mainTexture = this.CoinsIcon;
                this.colorSwapper.color = this.CoinsColor;
            }
            else if (category == PointOfInterestCategory.Other)
            {
                this.IconRenderer.material.mainTexture = this.OtherIcon;
                this.colorSwapper.color = this.OtherColor;
            }
        }

        /// <summary>
        /// function called by the on click event in the element map icon
        /// </summary>
        public void OnClick()
        {
            Console.Log(ConsoleMessageType.GUI, "PointOfInterest.OnClick");
            Console.Log(ConsoleMessageType.Flow, Game.GameStarted + " " + GameManager.GameMode);


            // The checks run in this order, so the tutorial is asked only once a game has started
            // and a mode is set.
            if (!Game.GameStarted) return;
            if (GameManager.GameMode == GameMode.None) return;
            if (GameManager.GameMode == GameMode.Tutorial && !TutorialManager.CanClickOnPOI()) return;

            var mapIcon = this.GetComponent<MapIconAnimator>();

            // it was a dynamic raid
            if (mapIcon == null)
            {
                Game.ShowAnimatedPoi(this.PointOfInterestID, transform.position, this.category, this.gameObject);
            }
            else if (GUIManager.CurrentSelectedMapIcon != mapIcon) //so show it is was clicked on
            {

                Game.OnPOIClick(this.PointOfInterestID, transform.position, mapIcon);
            }
            else //so hide it if it was already showing
            {
                GUIManager.HidePopupIfPossible();
            }
        }

        #endregion Methods
    }
}
