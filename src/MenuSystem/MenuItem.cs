/*
 * Base for menu entries that holds a 3D position and an active flag; only subclasses can construct
 * one, and both constructors start it inactive, with the parameterless one placing it at the
 * origin.
 */
using Microsoft.Xna.Framework;

namespace SpaceTaxi.MenuSystem {
    internal class MenuItem {
        #region Internal

        protected Vector3 pos_;
        protected bool active_;

        public bool Active {
            get { return active_; }
            set { active_ = value; }
        }

        public Vector3 Pos {
            get { return pos_; }
        }

        #endregion

        #region Constructors

        protected MenuItem(Vector3 pos) {
            this.pos_ = pos;
            this.active_ = false;
        }

        protected MenuItem() {
            this.pos_ = Vector3.Zero;
            this.active_ = false;
        }

        #endregion
    }
}
