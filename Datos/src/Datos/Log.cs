/*
 * Writes an exception and each of its inner exceptions, one entry per level, through
 * Consola.WriteLine. A ReflectionTypeLoadException also has each of its loader exceptions written
 * after a header line. Any error while logging is caught and discarded, so logging never throws to
 * the caller.
 */
using System;
using System.Reflection;

namespace Datos
{
    public static class Log
    {
        public static void RegisterException(Exception exeption)
        {
            try
            {
                // A null argument throws here and is swallowed by the outer catch, so nothing is
                // written.
                Save(exeption.ToString());

                Exception currentExeption = exeption.InnerException;

                while (currentExeption != null)
                {
                    Save(currentExeption.ToString());

                    if (currentExeption is ReflectionTypeLoadException)
                    {
                        // This exception has an array with all the exceptions thrown. Logging these exceptions.

                        Save("Property LoaderExceptions Of System.Reflection.ReflectionTypeLoadException");

                        foreach (Exception individualException in ((ReflectionTypeLoadException)currentExeption).LoaderExceptions)
                        {
                            Save(individualException.ToString());
                        }
                    }
                    // Walks down the chain until it reaches an exception that has no inner
                    // exception.
                    currentExeption = currentExeption.InnerException;

                    
                }
            }
            catch (Exception)
            {
            }
     
  

        }
        private static void Save(string mensaje)
        {
            try
            {
                Consola.WriteLine(mensaje);
       
            }
            catch (Exception)
            {
            }
        }

       
    }
 }
