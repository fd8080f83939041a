/*
 * Extends ContactRelations with To, Cc and Bcc flags, a DisplayEmail string and an IsEmailValid
 * flag.
 */
using Cyvanor.Pritenia.Shared.Data.Model;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities
{
 internal class RelationItem : ContactRelations
    {
     public bool  To { get; set; }
     public bool  Cc { get; set; }
     public bool  Bcc { get; set; }

     public string  DisplayEmail { get; set; }
       
     public bool IsEmailValid { get; set; }
        
    }
}
