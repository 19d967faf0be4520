/*
 * Builds a GraphQL selection set from a type's public properties, nesting a braced block for each
 * class-typed property other than string.
 */
using System;
using System.Text;

namespace PRILALIO.SDK.Internal.Util
{
    internal class GraphQLRequestBuilder
    {
        private Type _requestClass;

        public GraphQLRequestBuilder(Type requestClass)
        {
            _requestClass = requestClass;
        }

        /// <summary>
        /// Example: a type with a string Id and a class-typed Owner holding a string Name yields "{
        /// Id Owner{ Name } }".
        /// </summary>
        public string Build()
        {
            StringBuilder sb = new StringBuilder();
            AppendClassProperties(_requestClass, sb);
            return sb.ToString();
        }

        private void AppendClassProperties(Type type, StringBuilder builder)
        {
            builder.Append('{');
            foreach (var prop in  type.GetProperties())
            {
                builder.Append(' ');
                builder.Append(prop.Name);
                if (prop.PropertyType.IsClass && prop.PropertyType != typeof(string))
                {
                    AppendClassProperties(prop.PropertyType, builder);
                }
            }
            builder.Append(" }");
        }
    }
}
