/*
 * Keeps user controls in two lists, preferred users and cards, chosen by eArray. Add, Move and
 * Sort act on one or both lists, while Contains, Remove and Count see both. Enumeration through
 * UserEnumerator yields every preferred user before any card. GetArray hands out the live list
 * itself, so changes made through it show in every later call.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace vellaTra
{
    /// <summary>
    /// Summary description for UserArray.
    /// </summary>
    [GuidAttribute("99162CAD-8B9E-4b6f-BB55-50009754C1CB")]
    [ClassInterface(ClassInterfaceType.None),
     ComVisibleAttribute(false)]
    public class UserArray : IEnumerable
    {
        protected ArrayList arrayUserControls = new ArrayList();
        protected ArrayList arrayPreferredUsers = new ArrayList();

        [ComVisibleAttribute(false)]
        public enum eArray
        {
            /// <summary>
            /// Values other than 0 and 1 can only come from a cast: GetArray answers them with
            /// null, ArrayCount and Move with -1, while Sort and Add treat them as Preferred.
            /// </summary>
            Cards = 0,
            Preferred = 1
        }

        public UserArray()
        { }

        public void Sort(IComparer Comparer)
        {
            arrayUserControls.Sort(Comparer);
            arrayPreferredUsers.Sort(Comparer);
        }

        public void Sort(IComparer Comparer, eArray eSelection)
        {
            if (eSelection == eArray.Cards)
                arrayUserControls.Sort(Comparer);
            else
                arrayPreferredUsers.Sort(Comparer);
        }

        // Return en enumerator that glues the preferred lines collection and the bsc lines one into only one
        public UserEnumerator GetEnumerator()
        {
            // The enumerator keeps references to both live lists, so changing either list during
            // enumeration makes the ArrayList enumerator throw on its next move.
            return new UserEnumerator(arrayPreferredUsers, arrayUserControls);
        }

        //IEnumerable members
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public bool Contains(UserControl User)
        {
            bool bRetValue = false;

            if (arrayPreferredUsers.Contains(User))
                bRetValue = true;
            else if (arrayUserControls.Contains(User))
                bRetValue = true;
            return bRetValue;
        }

        /// <summary>
        /// Only the first occurrence in one list is removed, and the preferred list is checked
        /// first, so a user held in both lists stays on the card list after one call.
        /// </summary>
        public void Remove(UserControl User)
        {
            try
            {
                if (arrayPreferredUsers.Contains(User))
                    arrayPreferredUsers.Remove(User);
                else if (arrayUserControls.Contains(User))
                    arrayUserControls.Remove(User);
            }
            catch
            {
            }

        }

        public int Add(UserControl User)
        {
            return Add(User, UserArray.eArray.Cards);
        }

        /// <summary>
        /// Returns the user's index within the chosen list, not within the combined order;
        /// duplicates are not checked, so the same user can be added twice.
        /// </summary>
        public int Add(UserControl User, eArray eSelection)
        {
            int iRetValue;
            if (eSelection == eArray.Cards)
                iRetValue = arrayUserControls.Add(User);
            else
                iRetValue = arrayPreferredUsers.Add(User);

            return iRetValue;
        }

        internal ArrayList GetArray(eArray eSelection)
        {
            if (eSelection == eArray.Cards)
                return arrayUserControls;
            else if (eSelection == eArray.Preferred)
                return arrayPreferredUsers;
            else
                return null;

        }

        /// <summary>
        /// Removing from the other list does nothing if the user isn't there, and the user is
        /// appended even if the target list already holds it: Move(u, Cards) on a user already on
        /// the card list leaves it there twice.
        /// </summary>
        public int Move(UserControl User, eArray eToArray)
        {
            if (eToArray == eArray.Cards)
            {
                arrayPreferredUsers.Remove(User);
                return arrayUserControls.Add(User);
            }
            else if (eToArray == eArray.Preferred)
            {
                arrayUserControls.Remove(User);
                return arrayPreferredUsers.Add(User);
            }
            else
                // Error
                return -1;

        }
        public int Count
        {
            get
            {
                return arrayPreferredUsers.Count + arrayUserControls.Count;
            }
        }
        public int ArrayCount(eArray eArrayToCount)
        {
            if (eArrayToCount == eArray.Cards)
                return arrayUserControls.Count;
            else if (eArrayToCount == eArray.Preferred)
                return arrayPreferredUsers.Count;
            else
                return -1;
        }

    }

    // UserEnumerator class
    /// <summary>
    /// Summary description for UserEnumerator.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None),
     ComVisibleAttribute(false),
GuidAttribute("D1EF8270-2FA8-425f-B759-79A5F721A235")]
    public class UserEnumerator : IEnumerator
    {
        private ArrayList m_arrayUserControls;
        private ArrayList m_arrayPreferredUsers;
        private IEnumerator m_MyEnum;
        /// <summary>
        /// Set once the enumerator has switched from the preferred list to the card list, so the
        /// switch happens at most once per pass.
        /// </summary>
        private bool m_bPreferredDone = false;

        public UserEnumerator(ArrayList arrayPreferredUsers, ArrayList arrayUserControls)
        {
            m_arrayPreferredUsers = arrayPreferredUsers;
            m_arrayUserControls = arrayUserControls;
            m_MyEnum = m_arrayPreferredUsers.GetEnumerator();
        }
        /// <summary>
        /// A fresh enumerator over the preferred list is taken, so the next MoveNext starts again
        /// at the first preferred user.
        /// </summary>
        public void Reset()
        {
            m_MyEnum = m_arrayPreferredUsers.GetEnumerator();
            m_MyEnum.Reset();
            m_bPreferredDone = false;
        }

        /// <summary>
        /// Before the first MoveNext, or after the end, the underlying ArrayList enumerator throws.
        /// </summary>
        public UserControl Current
        {
            get
            {
                return (UserControl)m_MyEnum.Current;
            }
        }

        object IEnumerator.Current
        {
            get
            {
                return this.Current;
            }
        }

        /// <summary>
        /// With preferred [P] and cards [C1], the first call yields P, the second finds the
        /// preferred list done, switches and yields C1, and the third returns false with no further
        /// switch. An empty preferred list makes the very first call switch.
        /// </summary>
        public bool MoveNext()
        {
            bool bRet = this.m_MyEnum.MoveNext();

            if ((bRet == false) && (m_bPreferredDone == false))
            {
                m_MyEnum = m_arrayUserControls.GetEnumerator();
                bRet = this.m_MyEnum.MoveNext();
                this.m_bPreferredDone = true;
                return bRet;
            }
            return bRet;
        }
    }
}
