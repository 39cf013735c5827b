/*
 * Validator bound to one Document. A location counts as contained when that document's resources
 * include it. The validator listens to the document's Changed event and invalidates only when an
 * event reports changed resources. Swapping documents moves the subscription, and Dispose removes
 * it.
 */
using Fenrinix.Core;

namespace Fenrinix
{
    namespace Core
    {
        namespace Validators
        {
            public class DocumentValidator : Validator
            {
                protected Document document;

                public DocumentValidator()
                {
                    document = null;
                }
                public Document Document
                {
                    get { return document; }
                    set
                    {
                        // Documents are compared by reference. The old handler is detached before
                        // the new one is attached, so only the current document can trigger
                        // invalidation.
                        if (document != value)
                        {
                            if (document != null)
                            {
                                document.Changed -= OnDocumentChanged;
                            }
                            document = value;
                            if (document != null)
                            {
                                document.Changed += OnDocumentChanged;
                            }
                            // After a swap the handler is called with fresh event args. Whether
                            // the swap invalidates therefore follows ResourcesDidChange on a new
                            // DocumentEventArgs.
                            OnDocumentChanged(document, new DocumentEventArgs());
                        }
                    }
                }
                public override bool Contains(string location)
                {
                    // With no document, or a null location, nothing matches.
                    return document != null && location != null &&
                        document.Resources.IsIncluded(location);
                }
                protected override void Dispose(bool disposing)
                {
                    if (disposing)
                    {
                        if (document != null)
                        {
                            document.Changed -= OnDocumentChanged;
                            document = null;
                        }
                    }
                    base.Dispose(disposing);
                }
                protected void OnDocumentChanged(Document document, DocumentEventArgs e)
                {
                    // Changes that do not touch resources leave the validator valid.
                    if (e.ResourcesDidChange)
                    {
                        Invalidate();
                    }
                }
            }
        }
    }
}
