/*
 * Shifts ids from a source list so they land just above a destination minimum. The first id passed
 * to a GetNewId overload fixes the offset so that it maps to minimum + 1, and later ids keep the
 * same distance. The int, long and char overloads share one offset and one flag, so mixing them
 * reuses the first offset.
 */
using System;

namespace Ixroro.Tools
{
    /// <summary>
    /// Calcule un offset afin de faire correspondre 2 listes
    /// </summary>
    public class Offset
    {
        private long _offset;
        private Boolean isSet;
        private long _minIdDestination;
        private char _minDestination;

        public Offset(int minIdDestination) : this((long)minIdDestination)
        {

        }

        public Offset(long minIdDestination)
        {
            _minIdDestination = minIdDestination;
        }

        /// <summary>
        /// E.g. minimum 100 and first id 5 give offset 96: 5 maps to 101 and 7 to 103, while 4
        /// would give 100 and throws, since results must exceed the minimum.
        /// </summary>
        public int GetNewId(int sourceId)
        {
            // Only an explicit -1 counts as undefined; the char and parameterless constructors
            // leave the minimum at 0, which passes.
            if (_minIdDestination == -1)
            {
                throw new Exception("Id maximum de départ non défini.");
            }
            if (!isSet)
            {
                // Calcule l'offset
                _offset = _minIdDestination + 1 - sourceId;
                isSet = true;
            }
            if (_offset + sourceId < 0)
            {
                throw new Exception("l'id retourné est négatif !");
            }
            if (_offset + sourceId <= _minIdDestination)
            {
                throw new Exception("l'id retourné est inférieur au minimum défini !");
            }
            // Convert.ToInt32 throws OverflowException when the shifted id exceeds the int range.
            return Convert.ToInt32(_offset + sourceId);
        }

        public long GetNewId(long sourceId)
        {
            if (_minIdDestination == -1)
            {
                throw new Exception("Id maximum de départ non défini.");
            }
            if (!isSet)
            {
                // Calcule l'offset
                _offset = _minIdDestination + 1 - sourceId;
                isSet = true;
            }
            if ((_offset + sourceId) < 0)
            {
                throw new Exception("l'id retourné est négatif !");
            }
            if ((_offset + sourceId) <= _minIdDestination)
            {
                throw new Exception("l'id retourné est inférieur au minimum défini !");
            }
            return (_offset + sourceId);
        }

        /// <summary>
        /// Changing the minimum after the first mapping does not recompute the offset; it only
        /// moves the lower bound checked on later calls.
        /// </summary>
        public void SetMinIdDestination(long minIdDestination)
        {
            this._minIdDestination = minIdDestination;
        }

        public void SetMinIdDestination(int minIdDestination)
        {
            this._minIdDestination = minIdDestination;
        }

        public Offset(char minDestination)
        {
            if (minDestination == 0)
            {
                throw new ArgumentNullException("minDestination", "Le caractère fourni est null");
            }
            if (IsValidChar(minDestination) == false)
            {
                throw new ArgumentOutOfRangeException("minDestination", "Le caractère fourni doit être inclus dans [A-Z] ou [a-z]");
            }
            _minDestination = minDestination;
        }

        private Boolean IsValidChar(long id)
        {
            if (id >= 65 && id <= 90) return true;
            if (id >= 97 && id <= 122) return true;
            return false;
        }

        /// <summary>
        /// Minimum 'A' and first source 'a' give offset -31, so 'a' becomes 'B' and 'c' becomes
        /// 'D'; only results in A-Z or a-z are accepted, with no check against the minimum.
        /// </summary>
        public char GetNewId(char sourceId)
        {
            if (_minDestination == 0)
            {
                throw new Exception("Id maximum de départ non défini.");
            }
            if (!isSet)
            {
                // Calcule l'offset
                _offset = _minDestination + 1 - sourceId;
                isSet = true;
            }
            if (IsValidChar(_offset + sourceId) == false)
            {
                throw new Exception("L'id retourné est invalide");
            }
            return (char)(_offset + sourceId);
        }

        /// <summary>
        /// Unlike the char constructor, this setter does not reject 0 or non-letters.
        /// </summary>
        public void SetMinIdDestination(char minIdDestination)
        {
            this._minDestination = minIdDestination;
        }

        public Offset()
        {
            this.isSet = false;
        }
    }
}
