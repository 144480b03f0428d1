using System.Collections.Generic;

namespace SyraTro.HMI.Utilities
{
   /// <summary>
   /// Represents an object that can provide offset-based access to various data operations.
   /// </summary>
   public interface IItemsProvider<T>
   {
      /// <summary>
      /// Total number of items, used to bound the startIndex and count passed to FetchRange.
      /// </summary>
      int FetchCount();
      IList<T> FetchRange(int startIndex, int count);
   }
}
