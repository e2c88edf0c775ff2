/*
 * Unity component that subscribes to Firebase Messaging events in Start, passes each new
 * registration token to a FirebaseManager found in the scene for saving, logs incoming messages,
 * and unsubscribes in OnDestroy.
 */
using UnityEngine;
using Firebase;
using Firebase.Messaging;

   public class FirebaseNotificationController : MonoBehaviour {
   
   private FirebaseManager firebaseManager;   
   // Start is called before the first frame update
    public void Start() {
       firebaseManager = FindObjectOfType<FirebaseManager>();

       // A missing manager is only logged; the handlers are still subscribed.
       if (!firebaseManager)
           Debug.LogError (gameObject + " couldn't find FirebaseManager");
         
       FirebaseMessaging.TokenReceived += OnTokenReceived;
       FirebaseMessaging.MessageReceived += OnMessageReceived;
   }

   public void OnTokenReceived(object sender, TokenReceivedEventArgs token) {
       Debug.LogError("Received Registration Token: " + token.Token);
       firebaseManager.SavePushNotificationTokenToDB(token.Token.ToString());
   }

   public void OnMessageReceived(object sender, MessageReceivedEventArgs e) {
       Debug.LogError("Received a new message from: " + e.Message.From);
   }

   public void OnDestroy() {
       // These events are static, so unsubscribing stops them from calling into a destroyed
       // component.
       FirebaseMessaging.TokenReceived -= OnTokenReceived;
       FirebaseMessaging.MessageReceived -= OnMessageReceived;
   }
}
