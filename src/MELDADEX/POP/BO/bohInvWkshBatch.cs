/*
 * Carries the inputs of an invoice worksheet batch: a task and two filter queries, one for
 * invoices and one for documents, set once by the constructor and exposed read-only with a work
 * date.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Serialization;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using MELDADEX.POP.DB;
using MELDADEX.APP.Core.Shared;
namespace MELDADEX.POP.BO
   {
   public class bohInvWkshBatch : bohBase
      {
      private boInvoiceWkshTask _task;
      private rrFilterQuery _invquery;
      private rrFilterQuery _docquery;
      /// <summary>
      /// Set to today's date, with no time part, when the object is built, and no member changes it
      /// later.
      /// </summary>
      private DateTime _wdate = DateTime.Today;
      /// <summary>
      /// Stores the arguments as given, with no null checks.
      /// </summary>
      public bohInvWkshBatch (boInvoiceWkshTask task, 
                              rrFilterQuery qryinv, 
                              rrFilterQuery qrydoc)
         {
         _task = task;
         _invquery = qryinv;
         _docquery = qrydoc;
         }
      public boInvoiceWkshTask Task
         { get { return _task; }
           }
      public rrFilterQuery InvQuery
         { get { return _invquery; }
           }
      public rrFilterQuery DocQuery
         { get { return _docquery; } }
      public DateTime WorkDate
         { get { return _wdate; }
           }
      } // bohInvWkshBatch


   // end
   }
