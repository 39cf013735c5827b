using System;
using System.IO;
using System.Xml;
using System.Net;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Globalization;
using Fenrinix.Core.Utils;

namespace Fenrinix.Core.Net
{
   /// <summary>
   /// Class representing normal server API calls - client to Web server interface
   /// </summary>
   public class WebService {

      #region fields

      /// <summary>
      /// Web service URL - no parameters
      /// </summary>
      public readonly string Url;

      /// <summary>
      /// Client language
      /// </summary>
      public readonly string Language;

      /// <summary>
      /// Current site This might be used to deliver data for particular site
      /// </summary>
      public readonly string Site;

      #endregion
      #region construction

      /// <summary>
      /// Create web service class with given URL
      /// </summary>
      /// <param name="url">Web service URL</param>
      public WebService(string url)
         : this(url, null) {
      }

      /// <summary>
      /// Create web service class with given URL and language
      /// </summary>
      /// <param name="url">Web service URL</param>
      /// <param name="language">Client language</param>
      public WebService(string url, string language)
         : this(url, language, null) {
      }

      /// <summary>
      /// Create web service class with given URL, language and site
      /// </summary>
      /// <param name="url">Web service URL</param>
      /// <param name="language">Client language</param>
      /// <param name="site">Client site</param>
      public WebService(string url, string language, string site) {
         Url = url;
         Language = language;
         Site = site;
         // Afterwards Url always ends with "?", so GetQuery can append "action=" directly. A null
         // URL stays null.
         if (Url != null && !Url.EndsWith("?")) Url += "?";
      }

      #endregion
      #region methods

      /// <summary>
      /// Get products list
      /// This does NOT need authentication
      /// </summary>
      /// <returns>List of products</returns>
      /// <exception cref="WebServiceException">Server error</exception>
      public WebProducts GetProducts(string username, string country) {
         // Country falls back to "ee" when it is null or empty. Currency is "EUR" only when Site
         // is exactly "int" (the comparison is ordinal and case-sensitive); otherwise it is "EEK".
         return GetProducts(username, !String.IsNullOrEmpty(country) ? country : "ee", String.Equals(Site, "int") ? "EUR" : "EEK");
      }

      /// <summary>
      /// Get products list
      /// This does NOT need authentication
      /// </summary>
      /// <returns>List of prodducts</returns>
      /// <exception cref="WebServiceException">Server error</exception>
      public WebProducts GetProducts(string username, string country, string currency) {
         // Here username, country and currency travel in the query string, not in the POST body,
         // and GetQuery drops any of them that is null.
         string getData = GetQuery(Queries.SelectProducts, Parameters.Username, username, Parameters.Country, country, Parameters.Currency, currency);
         WebServiceExceptionCode error = WebServiceExceptionCode.Unknown;
         WebProducts products = null;
         // Each call creates and disposes its own WebClient, so calls share no client state.
         using (WebClient client = new WebClient()) {
            try {
               // Failures inside Send (connection, SSL, HTTP status) land in the outer catch as
               // NoConnection. Parse failures are caught by the inner try first and become
               // InvalidData, so the two never mix.
               Stream stream = this.Send(client, getData);
               try {
                  using (XmlReader reader = new XmlTextReader(stream)) {
                     while (reader.Read()) {
                        // Each node is offered to the result parser first and then to the error
                        // parser. The first match of either one ends the loop.
                        if ((products = WebProducts.Parse(reader)) != null) break;
                        if (WebError.Parse(reader) != null) {
                           error = WebServiceExceptionCode.InvalidData;
                           break;
                        }
                     }
                  }
               } catch (Exception ex) {
                  error = WebServiceExceptionCode.InvalidData;
                  Log.Error(ex);
               }
            } catch (Exception ex) {
               // SSL errors...
               error = WebServiceExceptionCode.NoConnection;
               Log.Error(ex);
            }
         }
         // Unknown doubles as "no error": any other code means one of the branches above fired. If
         // the response ends with neither a product list nor an error node, nothing is thrown and
         // null is returned.
         if (error != WebServiceExceptionCode.Unknown) throw new WebServiceException(error);
         return products;
      }

      /// <summary>
      /// Get order information
      /// </summary>
      /// <returns>Order information</returns>
      /// <exception cref="WebServiceException">Server error</exception>
      public WebOrder GetOrder(WebCredential credential, string id) {
         // create arguments
         WebServiceExceptionCode error = WebServiceExceptionCode.Unknown;
         WebOrder order = null;
         WebError errorNode = null;
         using (WebClient client = new WebClient()) {
            try {
               // GetQuery builds only the action URL; credentials and id go as POST form data.
               Stream stream = this.Send(client, GetQuery(Queries.SelectOrder), Parameters.Username, credential.Username, Parameters.Password, credential.Password, Parameters.ID, id);
               try {
                  using (XmlReader reader = new XmlTextReader(stream)) {
                     while (reader.Read()) {
                        if ((order = WebOrder.Parse(reader)) != null) break;
                        if ((errorNode = WebError.Parse(reader)) != null) {
                           // Only the auth error is told apart; every other server error id
                           // becomes InvalidParameters. A null ID throws inside the inner try and
                           // surfaces as InvalidData.
                           if (errorNode.ID.Equals(Errors.InvalidCredentials)) error = WebServiceExceptionCode.InvalidCredential;
                           else error = WebServiceExceptionCode.InvalidParameters;
                           break;
                        }
                     }
                  }
               } catch (Exception ex) {
                  error = WebServiceExceptionCode.InvalidData;
                  Log.Error(ex);
               }
            } catch (Exception ex) {
               // SSL errors...
               error = WebServiceExceptionCode.NoConnection;
               Log.Error(ex);
            }
         }
         if (error != WebServiceExceptionCode.Unknown) throw new WebServiceException(error);
         return order;
      }

      /// <summary>
      /// Get upload information
      /// </summary>
      /// <returns>Upload information</returns>
      /// <exception cref="WebServiceException">Server error</exception>
      public WebUpload GetUpload(WebCredential credential, string id) {
         // create arguments
         WebServiceExceptionCode error = WebServiceExceptionCode.Unknown;
         WebUpload upload = null;
         WebError errorNode = null;
         using (WebClient client = new WebClient()) {
            try {
               Stream stream = this.Send(client, GetQuery(Queries.SelectUpload), Parameters.Username, credential.Username, Parameters.Password, credential.Password, Parameters.ID, id);
               try {
                  using (XmlReader reader = new XmlTextReader(stream)) {
                     while (reader.Read()) {
                        if ((upload = WebUpload.Parse(reader)) != null) break;
                        if ((errorNode = WebError.Parse(reader)) != null) {
                           // An unknown ticket id is not treated as an error. It yields a
                           // WebUpload in the Blocked state for the requested id, and nothing is
                           // thrown.
                           if (errorNode.ID.Equals(Errors.InvalidCredentials)) error = WebServiceExceptionCode.InvalidCredential;
                           else if (errorNode.ID.Equals(Errors.InvalidTicketID)) upload = new WebUpload(id, WebUploadState.Blocked); // this is only reported in code process when user cancels the aplication
                           else error = WebServiceExceptionCode.InvalidData;
                           break;
                        }
                     }
                  }
               } catch (Exception ex) {
                  error = WebServiceExceptionCode.InvalidData;
                  Log.Error(ex);
               }
            } catch (Exception ex) {
               // SSL errors...
               error = WebServiceExceptionCode.NoConnection;
               Log.Error(ex);
            }
         }
         if (error != WebServiceExceptionCode.Unknown) throw new WebServiceException(error);
         return upload;
      }

      /// <summary>
      /// Extract product code
      /// </summary>
      /// <param name="scode">Product code</param>
      /// <returns>Code information OR null if code is invalid</returns>
      /// <exception cref="WebServiceException">Server error</exception>
      public WebCode GetCode(WebCredential credential, string scode) {
         // create arguments
         WebServiceExceptionCode error = WebServiceExceptionCode.Unknown;
         WebError errorNode = null;
         WebCode code = null;
         using (WebClient client = new WebClient()) {
            try {
               Stream stream = this.Send(client, GetQuery(Queries.SelectCode), Parameters.Username, credential.Username, Parameters.Password, credential.Password, Parameters.Code, scode);
               try {
                  using (XmlReader reader = new XmlTextReader(stream)) {
                     while (reader.Read()) {
                        if ((code = WebCode.Parse(reader)) != null) break;
                        if ((errorNode = WebError.Parse(reader)) != null) {
                           // An unconfirmed account (vemail) maps to InactiveCredential, kept
                           // apart from wrong credentials so the caller can ask for confirmation.
                           if (errorNode.ID.Equals(Errors.InvalidCredentials)) error = WebServiceExceptionCode.InvalidCredential;
                           else if (errorNode.ID.Equals(Errors.ValidateEmail)) error = WebServiceExceptionCode.InactiveCredential;
                           else error = WebServiceExceptionCode.InvalidData;
                           break;
                        }
                     }
                  }
               } catch (Exception ex) {
                  error = WebServiceExceptionCode.InvalidData;
                  Log.Error(ex);
               }
            } catch (Exception ex) {
               // SSL errors...
               error = WebServiceExceptionCode.NoConnection;
               Log.Error(ex);
            }
         }
         if (error != WebServiceExceptionCode.Unknown) throw new WebServiceException(error);
         return code;
      }

      /// <summary>
      /// Extract user data
      /// </summary>
      /// <returns>User data</returns>
      /// <exception cref="WebServiceException">Server error</exception>
      public WebUser GetUser(WebCredential credential) {
         // create arguments
         WebServiceExceptionCode error = WebServiceExceptionCode.Unknown;
         WebError errorNode = null;
         WebUser user = null;
         using (WebClient client = new WebClient()) {
            try {
               Stream stream = this.Send(client, GetQuery(Queries.SelectUser), Parameters.Username, credential.Username, Parameters.Password, credential.Password);
               try {
                  using (XmlReader reader = new XmlTextReader(stream)) {
                     while (reader.Read()) {
                        if ((user = WebUser.Parse(reader)) != null) break;
                        if ((errorNode = WebError.Parse(reader)) != null) {
                           // The mapping is the same as in GetCode, so the two are best kept in
                           // step.
                           if (errorNode.ID.Equals(Errors.InvalidCredentials)) error = WebServiceExceptionCode.InvalidCredential;
                           else if (errorNode.ID.Equals(Errors.ValidateEmail)) error = WebServiceExceptionCode.InactiveCredential;
                           else error = WebServiceExceptionCode.InvalidData;
                           break;
                        }
                     }
                  }
               } catch (Exception ex) {
                  error = WebServiceExceptionCode.InvalidData;
                  Log.Error(ex);
               }
            } catch (Exception ex) {
               // SSL errors...
               error = WebServiceExceptionCode.NoConnection;
               Log.Error(ex);
            }
         }
         if (error != WebServiceExceptionCode.Unknown) throw new WebServiceException(error);
         return user;
      }

      /// <summary>
      /// Get user manifest
      /// </summary>
      /// <returns></returns>
      /// <exception cref="WebServiceException">Server error</exception>
      public WebManifest GetManifest() {
         // The manifest URL carries only action, version, language and site.
         string url = GetQuery(Queries.SelectManifest);
         WebManifest result = null;
         WebServiceExceptionCode error = WebServiceExceptionCode.Unknown;
         using (WebClient client = new WebClient()) {
            try {
               Stream stream = this.Send(client, url);
               try {
                  using (XmlReader reader = new XmlTextReader(stream)) {
                     while (reader.Read()) {
                        // Any server error node becomes InvalidData. This request sends no
                        // credentials, so there is no auth case to tell apart.
                        if ((result = WebManifest.Parse(reader)) != null) break;
                        if (WebError.Parse(reader) != null) {
                           error = WebServiceExceptionCode.InvalidData;
                           break;
                        }
                     }
                  }
               } catch (Exception ex) {
                  error = WebServiceExceptionCode.InvalidData;
                  Log.Error(ex);
               }
            } catch (Exception ex) {
               // SSL errors...
               error = WebServiceExceptionCode.NoConnection;
               Log.Error(ex);
            }
         }
         if (error != WebServiceExceptionCode.Unknown) throw new WebServiceException(error);
         return result;
      }

      /// <summary>
      /// Authenticate user
      /// </summary>
      /// <returns>True iif authentication was successful. False else.</returns>
      public bool Auth(WebCredential credential) {
         string url = GetQuery(Queries.AuthUser);
         WebError errorNode = null;
         WebServiceExceptionCode error = WebServiceExceptionCode.Unknown;
         using (WebClient client = new WebClient()) {
            try {
               Stream stream = this.Send(client, url,
                  Parameters.Username, credential.Username,
                  Parameters.Password, credential.Password);
               try {
                  using (XmlReader reader = new XmlTextReader(stream)) {
                     while (reader.Read()) {
                        if ((errorNode = WebError.Parse(reader)) != null) {
                           // Success is reported as an error node whose id is "none". A response
                           // with no error node at all also counts as success.
                           if (errorNode.ID.Equals(Errors.None)) break;
                           else if (errorNode.ID.Equals(Errors.InvalidCredentials)) error = WebServiceExceptionCode.InvalidCredential;
                           else if (errorNode.ID.Equals(Errors.ValidateEmail)) error = WebServiceExceptionCode.InactiveCredential;
                           else error = WebServiceExceptionCode.InvalidData;
                           break;
                        }
                     }
                  }
               } catch (Exception ex) {
                  error = WebServiceExceptionCode.InvalidData;
                  Log.Error(ex);
               }
            } catch (Exception ex) {
               // SSL errors...
               error = WebServiceExceptionCode.NoConnection;
               Log.Error(ex);
            }
         }
         if (error != WebServiceExceptionCode.Unknown) throw new WebServiceException(error);
         // This method never returns false. Every failure is thrown as WebServiceException.
         return true;
      }

      /// <summary>
      /// Request password reset from server
      /// </summary>
      /// <returns>True iif reset was successful. False else.</returns>
      public bool ResetPassword(string username, string email) {
         // create request
         string url = GetQuery(Queries.ResetPassword);
         // client resources
         WebError errorNode = null;
         WebServiceExceptionCode error = WebServiceExceptionCode.Unknown;
         using (WebClient client = new WebClient()) {
            try {
               Stream stream = this.Send(client, url, Parameters.Username, username, Parameters.Email, email);
               try {
                  using (XmlReader reader = new XmlTextReader(stream)) {
                     while (reader.Read()) {
                        if ((errorNode = WebError.Parse(reader)) != null) {
                           // As in Auth, "none" is success, and false is never returned.
                           if (errorNode.ID.Equals(Errors.None)) break;
                           else if (errorNode.ID.Equals(Errors.InvalidCredentials)) error = WebServiceExceptionCode.InvalidCredential;
                           else error = WebServiceExceptionCode.InvalidData;
                           break;
                        }
                     }
                  }
               } catch (Exception ex) {
                  error = WebServiceExceptionCode.InvalidData;
                  Log.Error(ex);
               }
            } catch (Exception ex) {
               // SSL errors...
               error = WebServiceExceptionCode.NoConnection;
               Log.Error(ex);
            }
         }
         if (error != WebServiceExceptionCode.Unknown) throw new WebServiceException(error);
         return true;
      }

      /// <summary>
      /// Create user
      /// </summary>
      /// <returns>Result</returns>
      /// <exception cref="WebServiceException">Server error</exception>
      public WebUserResult CreateUser(WebCredential credential, WebUser user) {
         // Creation and update share one request builder; only the action name differs, and no new
         // password is passed.
         return UpdateUser(Queries.CreateUser, credential, user, null);
      }

      /// <summary>
      /// Update user data
      /// </summary>
      /// <param name="credential">User credential</param>
      /// <param name="user">User data</param>
      /// <returns>True iif update was successful. False else.</returns>
      /// <exception cref="WebServiceException">Server error</exception>
      public WebUserResult UpdateUser(WebCredential credential, WebUser user) {
         return UpdateUser(credential, user, null);
      }

      /// <summary>
      /// Update user data
      /// </summary>
      /// <param name="credential">User credential</param>
      /// <param name="user">User data</param>
      /// <param name="password">New password OR null is password should belk</param>
      /// <returns>True iif update was successful. False else.</returns>
      /// <exception cref="WebServiceException">Server error</exception>
      public WebUserResult UpdateUser(WebCredential credential, WebUser user, string password) {
         // The form is the same as CreateUser, but with the update_user action and an optional new
         // password.
         return UpdateUser(Queries.UpdateUser, credential, user, password);
      }

      /// <summary>
      /// Create new (uninitialized) upload handle for piping device data 
      /// </summary>
      /// <param name="credential">Credential</param>
      /// <returns>Upload information</returns>
      /// <exception cref="WebServiceException">Server error</exception>
      public WebUpload CreateUpload(WebCredential credential, string id, WebOrder order, WebDelivery delivery, long fileSize) {
         // create request
         string url = GetQuery(Queries.CreateUpload);
         WebServiceExceptionCode error = WebServiceExceptionCode.Unknown;
         WebUpload upload = null;
         WebError errorNode = null;
         using (WebClient client = new WebClient()) {
            try {
               // A null hint or code is passed on as a null value rather than being left out here.
               // fileSize is formatted with the invariant culture, so no locale-specific
               // separators reach the server.
               Stream stream = this.Send(client, url,
                  // credentials
                  Parameters.Username, credential.Username, Parameters.Password, credential.Password,
                  // data packet
                  Parameters.ID, id,
                  // delivery
                  Parameters.Data, order.ToString(),
                  // hint
                  Parameters.Hint, order.Hint != null ? order.Hint.ToString() : null,
                  // code
                  Parameters.Code, order.Code != null ? order.Code.ID : null,
                  // file size
                  Parameters.FileSize, fileSize.ToString(NumberFormatInfo.InvariantInfo),
                  // address
                  Parameters.Firstname, delivery.FirstName,
                  Parameters.Lastname, delivery.LastName,
                  Parameters.Country, delivery.Country,
                  Parameters.County, delivery.County,
                  Parameters.City, delivery.City,
                  Parameters.Street, delivery.Street,
                  Parameters.Building, delivery.Building,
                  Parameters.Apartment, delivery.Apartment,
                  Parameters.ZipCode, delivery.ZipCode,
                  // comments
                  Parameters.Comments, delivery.Comments
                  );
               try {
                  using (XmlReader reader = new XmlTextReader(stream)) {
                     while (reader.Read()) {
                        // The server answers with the new ticket as an upload node. When neither
                        // node appears, null is returned without an exception.
                        if ((upload = WebUpload.Parse(reader)) != null) break;
                        if ((errorNode = WebError.Parse(reader)) != null) {
                           if (errorNode.ID.Equals(Errors.InvalidCredentials)) error = WebServiceExceptionCode.InvalidCredential;
                           else error = WebServiceExceptionCode.InvalidData;
                           break;
                        }
                     }
                  }
               } catch (Exception ex) {
                  error = WebServiceExceptionCode.InvalidData;
                  Log.Error(ex);
               }
            } catch (Exception ex) {
               // SSL errors...
               error = WebServiceExceptionCode.NoConnection;
               Log.Error(ex);
            }
         }
         if (error != WebServiceExceptionCode.Unknown) throw new WebServiceException(error);
         return upload;
      }

      /// <summary>
      /// Delete (unfinished) upload
      /// </summary>
      /// <param name="credential">Credential</param>
      /// <param name="id">Upload identifier</param>
      /// <returns>True iif upload was deleted. False else</returns>
      /// <exception cref="WebServiceException">Server error</exception>
      public bool DeleteUpload(WebCredential credential, string id) {
         // create request
         string url = GetQuery(Queries.DeleteUpload);
         WebServiceExceptionCode error = WebServiceExceptionCode.Unknown;
         WebError errorNode = null;
         using (WebClient client = new WebClient()) {
            try {
               Stream stream = this.Send(client, url,
                  // credentials
                  Parameters.Username, credential.Username, Parameters.Password, credential.Password,
                  // data packet
                  Parameters.ID, id
                  );
               try {
                  using (XmlReader reader = new XmlTextReader(stream)) {
                     while (reader.Read()) {
                        if ((errorNode = WebError.Parse(reader)) != null) {
                           // Here "none" means the upload was deleted. Any other id except auth
                           // becomes InvalidData.
                           if (errorNode.ID.Equals(Errors.None)) break;
                           else if (errorNode.ID.Equals(Errors.InvalidCredentials)) error = WebServiceExceptionCode.InvalidCredential;
                           else error = WebServiceExceptionCode.InvalidData;
                           break;
                        }
                     }
                  }
               } catch (Exception ex) {
                  error = WebServiceExceptionCode.InvalidData;
                  Log.Error(ex);
               }
            } catch (Exception ex) {
               // SSL errors...
               error = WebServiceExceptionCode.NoConnection;
               Log.Error(ex);
            }
         }
         if (error != WebServiceExceptionCode.Unknown) throw new WebServiceException(error);
         return true;
      }

      /// <summary>
      /// Stringify
      /// </summary>
      /// <returns>Web service URL</returns>
      public override string ToString() {
         return Url;
      }
      #endregion
      #region request builders

      protected Stream Send(WebClient client, string url) {
         // The dummy pair makes postData two elements long, so the overload below takes the POST
         // branch. Calls that have no form data, such as GetProducts and GetManifest, therefore
         // still go out as POST, with all their parameters in the query string.
         return Send(client, url, "dummy", "dummy");
      }

      protected Stream Send(WebClient client, string getData, params string[] postData) {
         // construct request builder
         WebRequestBuilder postBuilder = postData != null && postData.Length > 1 ? new WebRequestBuilder(postData) : null;
         // Only the form keys are logged, never their values, so the passwords posted here do not
         // reach the debug log.
         if (Log.IsDebugEnabled()) Log.Debug("WebService():\nGET: '{0}'\nPOST: {1}\n", getData, postBuilder != null ? string.Join(", ", ((NameValueCollection)postBuilder).AllKeys) : "(null)");
         // check request type
         if (postBuilder != null && postBuilder.Count > 0) {
            byte[] bytes = client.UploadValues(getData, "POST", postBuilder);
            if (Log.IsDebugEnabled()) {
               try {
                  Log.Debug("{0}\n", new string(System.Text.Encoding.UTF8.GetChars(bytes)));
               } catch (Exception) {
                  Log.Debug("(null)");
               }
            }
            // UploadValues has already read the whole response into memory, so this stream stays
            // readable after the caller's WebClient is disposed.
            return new MemoryStream(bytes);
         }
         // return default response
         return client.OpenRead(getData);
      }

      /// <summary>
      /// Shared by CreateUser and UpdateUser. The action selects create_user or update_user, and
      /// the field set sent is the same for both.
      /// </summary>
      protected WebUserResult UpdateUser(string action, WebCredential credential, WebUser user, string password) {
         string url = GetQuery(action);
         WebServiceExceptionCode error = WebServiceExceptionCode.Unknown;
         // The result starts as Unknown and stays so when the server sends a user node, or no node
         // that either parser recognises.
         WebUserResult result = WebUserResult.Unknown;
         WebError errorNode = null;
         using (WebClient client = new WebClient()) {
            try {
               Stream stream = this.Send(client, url,
                  Parameters.Firstname, user.FirstName,
                  Parameters.Lastname, user.LastName,
                  Parameters.Country, user.Country,
                  Parameters.County, user.County,
                  Parameters.City, user.City,
                  Parameters.Email, user.Email,
                  Parameters.PhoneArea, user.PhoneArea,
                  Parameters.Phone, user.Phone,
                  Parameters.Street, user.Street,
                  Parameters.Building, user.Building,
                  Parameters.Apartment, user.Apartment,
                  Parameters.ZipCode, user.ZipCode,
                  Parameters.Comments, user.Comments,
                  Parameters.Subscribe, user.Subscribe,
                  Parameters.Username, credential.Username,
                  Parameters.Password, credential.Password,
                  Parameters.NewPassword, password);
               try {
                  using (XmlReader reader = new XmlTextReader(stream)) {
                     while (reader.Read()) {
                        // The user parameter is reused to hold the parsed node, so the caller's
                        // object is never changed by this assignment. A returned user node ends
                        // the loop but leaves result at Unknown.
                        if ((user = WebUser.Parse(reader)) != null) break;
                        if ((errorNode = WebError.Parse(reader)) != null) {
                           // A switch on strings needs compile-time constants, which is why Errors
                           // holds const fields rather than static readonly ones.
                           switch (errorNode.ID) {
                              // Invalid credentials are the only server error that throws here.
                              // Every field error comes back as a WebUserResult value, so the
                              // caller can point at the field at fault.
                              case Errors.InvalidCredentials: error = WebServiceExceptionCode.InvalidCredential; break;
                              case Errors.None: result = WebUserResult.OK; break;
                              case Errors.ValidateEmail: result = WebUserResult.ValidateEmail; break;
                              case Errors.InvalidFirstName: result = WebUserResult.InvalidFirstName; break;
                              case Errors.InvalidLastname: result = WebUserResult.InvalidLastName; break;
                              case Errors.InvalidEmail: result = WebUserResult.InvalidEmail; break;
                              case Errors.InvalidPhone: result = WebUserResult.InvalidPhone; break;
                              case Errors.InvalidCountry: result = WebUserResult.InvalidCountry; break;
                              case Errors.InvalidCity: result = WebUserResult.InvalidCity; break;
                              case Errors.InvalidStreet: result = WebUserResult.InvalidStreet; break;
                              case Errors.InvalidZipCode: result = WebUserResult.InvalidZipCode; break;
                              case Errors.InvalidUsername: result = WebUserResult.InvalidUsername; break;
                              // Error ids with no mapping here, including password, county and
                              // phoneArea, return Unknown rather than throwing.
                              default: result = WebUserResult.Unknown; break;
                           }
                           break;
                        }
                     }
                  }
               } catch (Exception ex) {
                  error = WebServiceExceptionCode.InvalidData;
                  Log.Error(ex);
               }
            } catch (Exception ex) {
               // Failures inside Send become NoConnection; parse failures are already turned into
               // InvalidData by the inner catch.
               error = WebServiceExceptionCode.NoConnection;
               Log.Error(ex);
            }
         }
         if (error != WebServiceExceptionCode.Unknown) throw new WebServiceException(error);
         return result;
      }
      
      protected string GetQuery(string action) {
         // The cast picks the dictionary overload; a bare null would match both overloads.
         return GetQuery(action, (Dictionary<string, string>)null);
      }

      protected string GetQuery(string action, params string[] args) {
         Dictionary<string, string> parameters = null;
         // Arguments are taken in name/value pairs. A trailing unpaired element is ignored, a pair
         // with a null name or value is skipped, and a repeated name keeps its last value.
         if (args.Length > 1) {
            parameters = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2) {
               string name = args[i];
               string value = args[i + 1];
               if (name == null || value == null) continue;
               parameters[name] = value;
            }
         }
         return GetQuery(action, parameters);
      }

      protected string GetQuery(string action, Dictionary<string, string> args) {
         // For example, with Url "svc?" and args {country: ee} the result is
         // "svc?action=select_products&country=ee&version=<major>.<minor>". After that come
         // "&lang=" and "&site=", each only when set.
         string url = Url + "action=" + action;
         // Parameter order follows Dictionary enumeration, not the order of the arguments.
         if (args != null) foreach (KeyValuePair<string, string> kvp in args) url += string.Format("&{0}={1}", kvp.Key, kvp.Value);
         url += string.Format("&version={0}.{1}", WebVersion.CurrentMajor, WebVersion.CurrentMinor);
         if (Language != null) url += string.Format("&lang={0}", Language);
         if (Site != null) url += string.Format("&site={0}", Site);
         // Escaping is applied once to the whole assembled URL, not to each value on its own; a
         // space in a value becomes %20.
         url = Uri.EscapeUriString(url);
         return url;
      }
      #endregion
      #region protocol
      #region errors

      /// <summary>
      /// Generic errors
      /// </summary>
      protected class Errors { // custom constants are weird in C#

         // -- VALIDATION ERRORS

         /// <summary>
         /// No error
         /// </summary>
         public const string None = "none";

         /// <summary>
         /// Confirm user account
         /// </summary>
         public const string ValidateEmail = "vemail";

         /// <summary>
         /// Invalid code
         /// </summary>
         public const string InvalidCode = "code";

         /// <summary>
         /// Ticket ID
         /// </summary>
         public const string InvalidTicketID = "id";

         // -- USER ERRORS

         /// <summary>
         /// Invalid credentials
         /// </summary>
         public const string InvalidCredentials = "auth";

         /// <summary>
         /// Invalid username
         /// </summary>
         public const string InvalidUsername = "username";

         /// <summary>
         /// Invalid password
         /// </summary>
         public const string InvalidPassword = "password";

         /// <summary>
         /// Invalid firstname
         /// </summary>
         public const string InvalidFirstName = "firstname";

         /// <summary>
         /// Invalid lastname
         /// </summary>
         public const string InvalidLastname = "lastname";

         /// <summary>
         /// Invalid user email
         /// </summary>
         public const string InvalidEmail = "email";

         /// <summary>
         /// Invalid phone
         /// </summary>
         public const string InvalidPhoneArea = "phoneArea";

         /// <summary>
         /// Invalid phone number
         /// </summary>
         public const string InvalidPhone = "phone";

         /// <summary>
         /// Invalid zip code
         /// </summary>
         public const string InvalidZipCode = "zipcode";

         /// <summary>
         /// Invalid country
         /// </summary>
         public const string InvalidCountry = "country";

         /// <summary>
         /// Invalid county
         /// </summary>
         public const string InvalidCounty = "county";

         /// <summary>
         /// Invalid city
         /// </summary>
         public const string InvalidCity = "city";

         /// <summary>
         /// Invalid street
         /// </summary>
         public const string InvalidStreet = "street";

         /// <summary>
         /// Invalid building
         /// </summary>
         public const string InvalidBuilding = "building";

         /// <summary>
         /// Invalid apartment
         /// </summary>
         public const string InvalidApartment = "apartment";

         /// <summary>
         /// Invalid comments
         /// </summary>
         public const string InvalidComments = "comments";
      }
      #endregion
      #region queries

      /// <summary>
      /// Web service queries
      /// </summary>
      protected class Queries {

         /// <summary>
         /// Authenticate user
         /// </summary>
         public const string AuthUser = "auth_user";

         /// <summary>
         /// Code extraction query
         /// </summary>
         public const string SelectCode = "select_code";

         /// <summary>
         /// Order extraction query
         /// </summary>
         public const string SelectOrder = "select_order";

         /// <summary>
         /// Create upload query
         /// </summary>
         public const string CreateUpload = "create_upload";

         /// <summary>
         /// Create user query
         /// </summary>
         public const string CreateUser = "create_user";

         /// <summary>
         /// Delete upload query
         /// </summary>
         public const string DeleteUpload = "delete_upload";

         /// <summary>
         /// Reset user password
         /// </summary>
         public const string ResetPassword = "reset_password";

         /// <summary>
         /// Manifest extraction query
         /// </summary>
         public const string SelectManifest = "select_manifest";

         /// <summary>
         /// Products extraction query
         /// </summary>
         public const string SelectProducts = "select_products";

         /// <summary>
         /// Upload extraction query
         /// </summary>
         public const string SelectUpload = "select_upload";

         /// <summary>
         /// User extraction query
         /// </summary>
         public const string SelectUser = "select_user";

         /// <summary>
         /// Update user query
         /// </summary>
         public const string UpdateUser = "update_user";
      }
      #endregion
      #region parameters

      /// <summary>
      /// Odr web service parametes
      /// </summary>
      protected class Parameters { // custom constants are weird in C#

         /// <summary>
         /// Apartment part of user address
         /// Unicode string
         /// </summary>
         public const string Apartment = "apartment";

         /// <summary>
         /// Building part of user address
         /// Unicode string
         /// </summary>
         public const string Building = "building";

         /// <summary>
         /// Comments part of user address
         /// Unicode string
         /// </summary>
         public const string Comments = "comments";

         /// <summary>
         /// Currency to be used for calculating product prices
         /// </summary>
         public const string Currency = "currency";

         /// <summary>
         /// User name
         /// ASCII-7 string
         /// </summary>
         public const string Username = "username";

         /// <summary>
         /// User password
         /// ASCII-7 string
         /// </summary>
         public const string Password = "password";

         /// <summary>
         /// New user password
         /// ASCII-7 string
         /// </summary>
         public const string NewPassword = "npwd";

         /// <summary>
         /// User first name
         /// Unicode string
         /// </summary>
         public const string Firstname = "firstname";

         /// <summary>
         /// User last name
         /// Unicode string
         /// </summary>
         public const string Lastname = "lastname";

         /// <summary>
         /// User email
         /// ASCII-7 string
         /// </summary>
         public const string Email = "email";

         /// <summary>
         /// Code string
         /// ASCII string
         /// </summary>
         public const string Code = "code";

         /// <summary>
         /// User country part of user address
         /// Unicode string
         /// </summary>
         public const string Country = "country";

         /// <summary>
         /// User county part of user address
         /// Unicode string
         /// </summary>
         public const string County = "county";

         /// <summary>
         /// User city part of user address
         /// Unicode string
         /// </summary>
         public const string City = "city";

         /// <summary>
         /// User street part of user address
         /// Unicode string
         /// </summary>
         public const string Street = "street";

         /// <summary>
         /// User phone area
         /// Area identifier
         /// </summary>
         public const string PhoneArea = "phoneArea";

         /// <summary>
         /// User phone
         /// Phone number
         /// </summary>
         public const string Phone = "phone";

         /// <summary>
         /// User zip code part of user address
         /// Unicode string
         /// </summary>
         public const string ZipCode = "zipcode";

         /// <summary>
         /// Should user receive promotional materials?
         /// Zero or one
         /// </summary>
         public const string Subscribe = "subscribe";

         /// <summary>
         /// (Upload) identifier
         /// </summary>
         public const string ID = "id";

         /// <summary>
         /// Upload data
         /// Base64 encoded string
         /// </summary>
         public const string Data = "data";

         /// <summary>
         /// Delivery hint
         /// Base64 encoded string
         /// </summary>
         public const string Hint = "hint";

         /// <summary>
         /// Upload file size
         /// Progress indicator (number of bytes) until write is finished or aborted
         /// </summary>
         public const string FileSize = "filesize";
      }
      #endregion
      #endregion
   }
}
