using Microsoft.Xna.Framework;

namespace XDL.Framework.Collections
{
    /// <summary>
    /// Fixed-capacity array of structs updated in place by a client; items whose Update returns
    /// false are dropped and the rest are packed with Copy. Adds past the capacity are ignored.
    /// </summary>
    public class UpdatableArray<T>
    {
        public interface Client
        {
            bool Update(GameTime gameTime, ref T item);
            void Copy(ref T item, ref T targetItem);
        }

        T[] m_items;
        int m_count;
        Client m_client;

        public UpdatableArray(int capacity, Client client)
        {
            m_items = new T[capacity];
            m_client = client;
        }

        public void Add(T item)
        {
            if (m_count < m_items.Length)
                m_items[m_count++] = item;
        }

        public void Update(GameTime gameTime)
        {
            int kept = 0;
            for (int i = 0; i < m_count; i++)
            {
                if (m_client.Update(gameTime, ref m_items[i]))
                {
                    if (kept != i)
                        m_client.Copy(ref m_items[i], ref m_items[kept]);
                    kept++;
                }
            }
            m_count = kept;
        }

        public void Clear()
        {
            m_count = 0;
        }
    }
}
