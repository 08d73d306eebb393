/*
 * Turns objects into XML strings and back with DataContractSerializer, optionally using a
 * DataContractResolver for type mapping. Each method has a resolver-free overload that passes
 * null. Both directions catch a fixed set of serializer, stream and argument exceptions and
 * rethrow what CoreAssert.CreateException builds for UnexpectedException; other exception types
 * pass through unchanged.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using SylaRa.Core.Exceptions;
using JetBrains.Annotations;

namespace SylaRa.Core.Helper
{
    public static class DataContractSerialization
    {
        public static string SerializeToXml([NotNull] object instance)
        {
            return SerializeToXml(instance, null);
        }

        /// <summary>
        ///     Converts an object to its XML string representation.
        /// </summary>
        public static string SerializeToXml([NotNull] object instance, [CanBeNull] DataContractResolver resolver)
        {
            CoreAssert.IsArgumentNotNull(instance, "instance");

            MemoryStream buffer = null;
            try
            {
                // The contract comes from the runtime type, so a derived instance is written as
                // its own type. Only the resolver branch uses the long constructor, which also
                // sets an unlimited object-graph size and preserveObjectReferences true, so shared
                // references are written as ids and refs; the output of the two branches can
                // therefore differ.
                DataContractSerializer serializer = resolver == null ?
                    new DataContractSerializer(instance.GetType()) :
                    new DataContractSerializer(instance.GetType(), null, Int32.MaxValue, false, true, null, resolver);

                buffer = new MemoryStream();
                serializer.WriteObject(buffer, instance);
                // WriteObject leaves the position at the end; without rewinding, ReadToEnd would
                // return an empty string.
                buffer.Seek(0, SeekOrigin.Begin);

                using (StreamReader reader = new StreamReader(buffer))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (SerializationException e)
            {
                throw CoreAssert.CreateException<UnexpectedException>(e);
            }
            catch (InvalidDataContractException e)
            {
                throw CoreAssert.CreateException<UnexpectedException>(e);
            }
            catch (QuotaExceededException e)
            {
                throw CoreAssert.CreateException<UnexpectedException>(e);
            }
            catch (IOException e)
            {
                throw CoreAssert.CreateException<UnexpectedException>(e);
            }
            catch (ArgumentException e)
            {
                throw CoreAssert.CreateException<UnexpectedException>(e);
            }
            catch (ObjectDisposedException e)
            {
                throw CoreAssert.CreateException<UnexpectedException>(e);
            }
            catch (OutOfMemoryException e)
            {
                throw CoreAssert.CreateException<UnexpectedException>(e);
            }
            finally
            {
                // Disposing the reader already closes the buffer; this covers failures before the
                // reader exists, and MemoryStream allows a second Dispose.
                if (buffer != null)
                {
                    buffer.Dispose();
                }
            }
        }

        public static T DeserializeFromXml<T>(string xml)
            where T : class
        {
            return DeserializeFromXml<T>(xml, null);
        }

        /// <summary>
        ///     Converts the XML string representation of an object to its instance.
        /// </summary>
        public static T DeserializeFromXml<T>(string xml, [CanBeNull] DataContractResolver resolver)
            where T : class
        {
            try
            {
                DataContractSerializer serializer = resolver == null ?
                    new DataContractSerializer(typeof(T)) :
                    new DataContractSerializer(typeof(T), null, Int32.MaxValue, false, true, null, resolver);

                // A null xml makes Encoding.UTF8.GetBytes throw ArgumentNullException, which is an
                // ArgumentException, so it is wrapped like the other failures.
                using (MemoryStream buffer = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)))
                {
                    // The as cast yields null instead of throwing when the deserialized object is
                    // not a T.
                    return serializer.ReadObject(buffer) as T;
                }
            }
            catch (ArgumentException e)
            {
                throw CoreAssert.CreateException<UnexpectedException>(e);
            }
            catch (SerializationException e)
            {
                throw CoreAssert.CreateException<UnexpectedException>(e);
            }
        }
    }
}
