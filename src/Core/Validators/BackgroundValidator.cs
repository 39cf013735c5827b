/*
 * Validator that matches one Background. A location matches when it equals the current
 * background's Location, and an object matches when it equals the background itself. Assigning a
 * different background through the property calls Invalidate; assigning an equal value changes
 * nothing.
 */
using System;
using Fenrinix.Core;

namespace Fenrinix
{
    namespace Core
    {
        namespace Validators
        {
            public class BackgroundValidator : Validator
            {
                public Background background;

                public BackgroundValidator()
                {
                    background = null;
                }
                public Background Background
                {
                    get { return background; }
                    set
                    {
                        if (!Object.Equals(background, value))
                        {
                            background = value;
                            Invalidate();
                        }
                    }
                }
                public override bool Contains(string location)
                {
                    // A null background matches no location. String.Equals compares ordinally and
                    // is case-sensitive.
                    return (background != null && String.Equals(background.Location, location));
                }
                public override bool Contains(object obj)
                {
                    if (obj is Background)
                    {
                        // Objects that are not a Background fall through to the base class.
                        return Object.Equals(background, (Background) obj);
                    }
                    return base.Contains(obj);
                }
            }
        }
    }
}
