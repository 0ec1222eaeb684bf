/*
 * Small helpers for SQL generation. EntityPair holds two nodes and renders nothing when visited.
 * ScopeStack keeps nested, case-insensitive name-to-node scopes and resolves a name from the
 * innermost scope outward. EntityWithFlagBase pairs content with a flag and can wrap an integer
 * count as invariant-culture text.
 */
using System;
using System.Collections.Generic;

namespace MiviTra.Common.Entity {
    internal sealed class EntityPair : EntityOptions {
        
        public SchemaNode First;
        
        public SchemaNode Second;
        
        public EntityPair(SchemaNode first, 
                SchemaNode second) {
            this.First = first;
            this.Second = second;
        }
        
        /// <summary>
        /// Visiting a pair writes nothing, so it only carries its two nodes.
        /// </summary>
        internal override void Accept(ScriptWriter writer, 
                RenderContext context) {
        }
    }
    
    internal sealed class ScopeStack {

        /// <summary>
        /// Push must come before Set. Set or Pop with no scope pushed indexes -1 and throws.
        /// </summary>
        private List<Dictionary<string, SchemaNode>> scopes = new List<Dictionary<string, SchemaNode>>();

        internal void Push() {
            scopes.Add(new Dictionary<string, SchemaNode>(StringComparer.OrdinalIgnoreCase));
        }
        
        internal void Pop() {
            scopes.RemoveAt((scopes.Count - 1));
        }
        
        internal void Set(String name, 
                SchemaNode node) {
            scopes[(scopes.Count - 1)][name] = node;
        }
        
        /// <summary>
        /// Inner scopes shadow outer ones. After Push, Set("T", a), Push and Set("t", b),
        /// Lookup("T") returns b. After one Pop it returns a. When no scope has the name, the
        /// result is null.
        /// </summary>
        internal SchemaNode Lookup(String name) {
            for (int index = (scopes.Count - 1); (index >= 0); index = (index - 1)) {
                if (scopes[index].ContainsKey(name)) {
                    return scopes[index][name];
                }
            }
            return null;
        }
    }
    
    internal abstract class EntityWithFlagBase : EntityOptions {
        
        private EntityOptions content;
        
        private bool flag;
        
        internal bool HasFlag {
            get {
                return flag;;
            }
        }
        
        internal EntityOptions Content {
            get {
                return content;;
            }
        }
        
        internal EntityWithFlagBase(EntityOptions content, 
                bool flag)
                : 
                base() {
            this.content = content;
            this.flag = flag;
        }
        
        /// <summary>
        /// Invariant culture keeps the digits free of culture-specific signs, for example -5
        /// becomes "-5".
        /// </summary>
        internal EntityWithFlagBase(int count, 
                bool flag)
                : 
                base() {
            CompositeNode node = new CompositeNode();
            System.IFormattable formattable = count;
            node.Append(formattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture));
            this.content = node;
            this.flag = flag;
        }
    }
}
