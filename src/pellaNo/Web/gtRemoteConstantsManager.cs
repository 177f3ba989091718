/*
 * Holds named constants as untyped objects and converts them when read. Set adds or overwrites,
 * Remove ignores absent keys, and ConstKeys returns a copy, so callers can change the store while
 * walking the keys.
 */
using UnityEngine;
using System.Collections.Generic;

namespace pellaNo.Web
{
    public class gtRemoteConstantsManager
    {
        public gtRemoteConstantsManager()
        {
            this.consts = new Dictionary<string, object>();
        }
        
        private Dictionary<string, object> consts;
        
        public void Clear()
        {
            this.consts.Clear();
        }

        public bool ContainsConst( string key )
        {
            return this.consts.ContainsKey( key );
        }

        public T Get<T>( string key )
        {
            return this.Get( key, default( T ) );
        }

        public T Get<T>( string key, T defaultValue )
        {
            // Convert.ChangeType does the conversion; e.g. a stored string "3" read as int gives
            // 3, while a value that cannot be converted throws instead of giving the default.
            return ( this.consts.ContainsKey( key ) ? (T)System.Convert.ChangeType( this.consts[ key ], typeof( T ) ) : defaultValue );
        }

        public string GetAsString( string key )
        {
            // Reading as object skips any real conversion and returns the stored value itself.
            object data = this.Get( key, (object)null );
            return( data == null ? null : data.ToString() );
        }
        
        public void Set( string key, object val )
        {
            if ( this.consts.ContainsKey( key ) )
            {
                this.consts[ key ] = val;
            }
            else
            {
                this.consts.Add( key, val );
            }
        }

        public void Remove( string key )
        {
            if ( this.consts.ContainsKey( key ) )
            {
                this.consts.Remove( key );
            }
        }

        public List<string> ConstKeys()
        {
            return new List< string >( this.consts.Keys );
        }
    }
}
